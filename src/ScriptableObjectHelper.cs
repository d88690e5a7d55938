/*
 * Loads ScriptableObject assets of type T through AssetBundlesManager and keeps one cached object
 * per closed type T. A repeat request for the same path reuses it, while any other path replaces
 * it.
 */
using UnityEngine;
using ObleNia;
using ObleNia.ResourceSystem;

public static class ScriptableObjectHelper<T> where T : ScriptableObject
{
    static T _scriptableObject;
    static string _curPath;

    public static T GetObject(string path)
    {
        if(path == _curPath && _scriptableObject != null)
            return _scriptableObject;
        
        _curPath = path;
        _scriptableObject = AssetBundlesManager.Instance.Load<T>(path);
        if(_scriptableObject != null)
            return _scriptableObject;
        else
        {
            Debug.LogError("Asset file '{0}' is not found!".FArgs(path));
            return null;
        }       
    }

    /// <summary>
    /// Same as GetObject but returns null without logging; _curPath is still updated and a failed
    /// load leaves the cache empty.
    /// </summary>
    public static T TryGetObject(string path)
    {
        if(path == _curPath && _scriptableObject != null)
            return _scriptableObject;

        _curPath = path;
        _scriptableObject = AssetBundlesManager.Instance.Load<T>(path);
        if(_scriptableObject != null)
            return _scriptableObject;
        
        return null;
    }
}
