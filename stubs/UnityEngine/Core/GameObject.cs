// Stand-in for the Unity engine: GameObject with its components, active state and lookup.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal Scene m_Scene;
        internal bool m_ActiveSelf = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, Type.EmptyTypes)
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_Scene = SceneManager.GetActiveScene();
            bool rect = Array.Exists(components, t => typeof(RectTransform).IsAssignableFrom(t));
            m_Transform = rect ? new RectTransform() : new Transform();
            Attach(m_Transform);
            EngineHost.s_GameObjects.Add(this);
            foreach (var type in components)
                if (!(type == typeof(Transform) || typeof(RectTransform).IsAssignableFrom(type)))
                    AddComponent(type);
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any int is accepted as a layer here. Unity logs an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string can be set as a tag in this stub. Unity throws when the tag is not defined in
        /// the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        // A GameObject belongs to the scene of its root.
        public Scene scene
        {
            get { return m_Transform.root.m_GameObject.m_Scene; }
        }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (var t = m_Transform; t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf)
                        return false;
                return !m_Destroyed;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed)
                return;
            bool parentActive = m_Transform.m_Parent == null || m_Transform.m_Parent.m_GameObject.activeInHierarchy;
            m_ActiveSelf = value;
            if (!parentActive)
                return;
            if (value)
                Activate(this);
            else
                Deactivate(this, true);
        }

        // Sends Awake/OnEnable through a subtree that has just become active in the hierarchy.
        internal static void Activate(GameObject go)
        {
            if (!go.m_ActiveSelf || go.m_Destroyed)
                return;
            foreach (var component in go.m_Components.ToArray())
            {
                if (!go.activeInHierarchy)
                    return;
                if (!component.m_Destroyed)
                    component.OnHierarchyActivated();
            }
            foreach (var child in go.m_Transform.m_Children.ToArray())
                if (go.activeInHierarchy)
                    Activate(child.m_GameObject);
        }

        // Sends OnDisable through a subtree that has just become inactive, and stops its coroutines.
        internal static void Deactivate(GameObject go, bool root)
        {
            if (!root && !go.m_ActiveSelf)
                return;
            foreach (var component in go.m_Components.ToArray())
                if (!component.m_Destroyed)
                    component.OnHierarchyDeactivated();
            foreach (var child in go.m_Transform.m_Children.ToArray())
                Deactivate(child.m_GameObject, false);
        }

        void Attach(Component component)
        {
            component.m_GameObject = this;
            m_Components.Add(component);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (m_Destroyed)
                throw new InvalidOperationException("Cannot add a component to a destroyed GameObject.");
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: '" + componentType + "' is not a component type that can be added.");
                return null;
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var required in new[] { require.m_Type0, require.m_Type1 })
                {
                    if (required == typeof(RectTransform) && !(m_Transform is RectTransform))
                        UseRectTransform();
                    else if (required != null && GetComponent(required) == null && !typeof(Transform).IsAssignableFrom(required))
                        AddComponent(required);
                }
            var component = (Component)Activator.CreateInstance(componentType, true);
            Attach(component);
            if (activeInHierarchy)
                component.OnHierarchyActivated();
            return component;
        }

        // A UI component requires a RectTransform: it takes the plain Transform's place.
        void UseRectTransform()
        {
            var old = m_Transform;
            var rt = new RectTransform();
            rt.m_GameObject = this;
            rt.m_Parent = old.m_Parent;
            if (old.m_Parent != null)
                old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
            foreach (var child in old.m_Children)
            {
                child.m_Parent = rt;
                rt.m_Children.Add(child);
            }
            rt.localPosition = old.localPosition;
            rt.localRotation = old.localRotation;
            rt.localScale = old.localScale;
            m_Components[m_Components.IndexOf(old)] = rt;
            m_Transform = rt;
            old.m_Destroyed = true;
        }

        public Component GetComponent(Type type)
        {
            foreach (var component in m_Components)
                if (!component.m_Destroyed && type.IsInstanceOfType(component))
                    return component;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (var component in m_Components)
                if (!component.m_Destroyed && component is T found)
                    return found;
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            var result = new List<T>();
            foreach (var component in m_Components)
                if (!component.m_Destroyed && component is T found)
                    result.Add(found);
            return result.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            var all = GetComponentsInChildren<T>(false);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var result = new List<T>();
            Collect(this, includeInactive, result);
            return result.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy)
                return;
            foreach (var component in go.m_Components)
                if (!component.m_Destroyed && component is T found)
                    result.Add(found);
            foreach (var child in go.m_Transform.m_Children)
                Collect(child.m_GameObject, includeInactive, result);
        }

        // Finds an active GameObject by name, or by a path such as "root/child".
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            var parts = name.TrimStart('/').Split('/');
            foreach (var go in EngineHost.s_GameObjects)
            {
                if (go.m_Destroyed || go.name != parts[parts.Length - 1] || !go.activeInHierarchy)
                    continue;
                var t = go.m_Transform;
                int i = parts.Length - 1;
                while (i > 0 && t.m_Parent != null && t.m_Parent.m_GameObject.name == parts[i - 1])
                {
                    t = t.m_Parent;
                    i--;
                }
                if (i == 0 && (!name.StartsWith("/") || t.m_Parent == null))
                    return go;
            }
            return null;
        }
    }
}
