using System;
using System.Collections.Generic;
using ObleNia;
using UnityEngine;

/// <summary>
/// Allows to easily find scene MonoBehaviours by id or name.
/// </summary>
/// <typeparam name="T"></typeparam>
public abstract class ObjectsCollectionTemplate<T> : MonoBehaviour
    where T : MonoBehaviour
{
    protected readonly Dictionary<int, T> objectsById = new Dictionary<int, T>();
    protected readonly Dictionary<string, T> objectsByName = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);

    protected ObjectsCollectionTemplate()
    {
    }

    protected virtual void Awake()
    {
        // The scan happens once in Awake; objects created later are not added.
        GetSceneObjects(transform);
    }

    protected void GetSceneObjects(Transform root)
    {
        // Get components from current transform
        T comp = root.GetComponent<T>();

        if (comp != null && CustomProcessing(comp))
        {
            // The key is the Transform instance id, not the component id, so lookups must pass
            // transform.GetInstanceID().
            objectsById.Add(comp.transform.GetInstanceID(), comp);
            // Dictionary.Add throws on a second object with the same name, ignoring case, and that
            // stops the scan.
            objectsByName.Add(comp.name, comp);
        }

        // Break if no children
        if (root.childCount == 0)
            return;

        // Move by children
        foreach (Transform child in root)
            GetSceneObjects(child);
    }

    /// <summary>
    /// Return false to leave an object out of both lookups; its children are still scanned.
    /// </summary>
    protected virtual bool CustomProcessing(T obj)
    {
        return true;
    }

    /// <summary>
    /// Gets component by unique id or null if not exist.
    /// </summary>
    /// <param name="objId"></param>
    /// <returns></returns>
    public T Get(int objId)
    {
        T comp;

        if (objectsById.TryGetValue(objId, out comp))
            return comp;

        Debug.LogError(TextUtils.FArgs("{1}: There is no object with id {0}!", objId, GetType()));

        return null;
    }

    public bool TryGet(int objId, out T obj)
    {
        return objectsById.TryGetValue(objId, out obj);
    }


    /// <summary>
    /// Gets component by name or null if not exist.
    /// </summary>
    /// <param name="objName"></param>
    /// <returns></returns>
    public T Get(string objName)
    {
        T comp;

        if (objectsByName.TryGetValue(objName, out comp))
            return comp;

        Debug.LogError(TextUtils.FArgs("{1}: There is no object with name {0}!", objName, GetType()));

        return null;
    }


    public bool TryGet(string objName, out T obj)
    {
        return objectsByName.TryGetValue(objName, out obj);
    }


    /// <summary>
    /// Checks if object with given uid exist.
    /// </summary>
    /// <param name="objId"></param>
    /// <returns></returns>
    public bool Contains(int objId)
    {
        return objectsById.ContainsKey(objId);
    }

    /// <summary>
    /// Checks if object with given name exist.
    /// </summary>
    /// <param name="objName"></param>
    /// <returns></returns>
    public bool Contains(string objName)
    {
        return objectsByName.ContainsKey(objName);
    }

    /// <summary>
    /// Gets all components.
    /// </summary>
    public ICollection<T> Objects
    {
        get { return objectsById.Values; }
    }

    /// <summary>
    /// Gets components count.
    /// </summary>
    public int Count
    {
        get { return objectsById.Count; }
    }
}
