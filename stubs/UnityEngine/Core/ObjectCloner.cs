// Stand-in for the Unity engine: what Object.Instantiate copies. A GameObject tree is cloned with
// new GameObjects and components; each clone is constructed (so field initialisers run), then
// gets the original's serialized fields (public or [SerializeField], not [NonSerialized] or
// readonly; arrays, lists and [Serializable] classes made anew, up to ten levels down, with their
// items or serialized fields copied in turn, so a dictionary or set, whose entries lie in private
// fields, comes out empty), with references to objects inside the tree pointed at their clones.
// Awake/OnEnable run once the tree is built.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class ObjectCloner
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        const int MaxDepth = 10;

        public static Dictionary<Object, Object> CloneTree(GameObject root, Transform parent, bool worldPositionStays)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            var clone = CreateClone(root, map, pairs);
            clone.name = root.name + "(Clone)";
            foreach (var pair in pairs)
                CopySerializedFields(pair.Key, pair.Value, map);

            var source = root.transform;
            var target = clone.transform;
            target.SetParent(parent, false);
            if (parent == null || worldPositionStays)
            {
                target.position = source.position;
                target.rotation = source.rotation;
                if (parent == null)
                    target.m_LocalScale = source.lossyScale;
            }
            clone.SetActive(root.activeSelf);
            return map;
        }

        // Builds the clone of a GameObject and its children, inactive, with no message sent.
        static GameObject CreateClone(GameObject source, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var clone = source.transform is RectTransform ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            clone.m_ActiveSelf = false;
            clone.layer = source.layer;
            clone.tag = source.tag;
            clone.hideFlags = source.hideFlags;
            map[source] = clone;
            CopyTransform(source.transform, clone.transform);
            map[source.transform] = clone.transform;
            foreach (var component in source.m_Components)
            {
                if (component is Transform || component.m_Destroyed)
                    continue;
                var copy = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.m_GameObject = clone;
                clone.m_Components.Add(copy);
                if (component is Behaviour behaviour)
                    ((Behaviour)copy).SetEnabledSilently(behaviour.enabled);
                map[component] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(component, copy));
            }
            foreach (var child in source.transform.m_Children)
            {
                var childClone = CreateClone(child.m_GameObject, map, pairs);
                childClone.transform.SetParent(clone.transform, false);
                childClone.m_ActiveSelf = child.m_GameObject.m_ActiveSelf;
            }
            return clone;
        }

        static void CopyTransform(Transform source, Transform target)
        {
            target.m_LocalPosition = source.m_LocalPosition;
            target.m_LocalRotation = source.m_LocalRotation;
            target.m_LocalScale = source.m_LocalScale;
            var rs = source as RectTransform;
            var rt = target as RectTransform;
            if (rs != null && rt != null)
            {
                rt.m_AnchorMin = rs.m_AnchorMin;
                rt.m_AnchorMax = rs.m_AnchorMax;
                rt.m_SizeDelta = rs.m_SizeDelta;
                rt.m_Pivot = rs.m_Pivot;
                rt.m_AnchoredPosition = rs.m_AnchoredPosition;
            }
        }

        static bool IsEngineCore(Type type)
        {
            return type == typeof(Object) || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour)
                || type == typeof(ScriptableObject) || typeof(Transform).IsAssignableFrom(type);
        }

        public static void CopySerializedFields(object source, object target, Dictionary<Object, Object> map)
        {
            CopyFields(source, target, map, 0);
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
        {
            var engine = typeof(Object).Assembly;
            for (var type = source.GetType(); type != null && !IsEngineCore(type) && type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(Flags))
                {
                    if (field.IsInitOnly || field.IsLiteral || field.IsNotSerialized)
                        continue;
                    if (type.Assembly == engine)
                    {
                        // Engine components keep their state in their own fields: copy the plain values.
                        var ft = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
                        if (!(ft.IsValueType || ft == typeof(string) || typeof(Object).IsAssignableFrom(ft)))
                            continue;
                    }
                    else if (!(field.IsPublic || field.IsDefined(typeof(SerializeField), false)) || !IsSerializable(field.FieldType))
                        continue;
                    field.SetValue(target, CopyValue(field.GetValue(source), map, depth));
                }
            }
        }

        static bool IsSerializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
                return true;
            // A jagged array such as int[][], or a list of lists, passes this check and is copied
            // by the stub. Unity's serializer does not support nested containers, so it does not
            // copy them.
            if (type.IsArray)
                return type.GetArrayRank() == 1 && IsSerializable(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return IsSerializable(type.GetGenericArguments()[0]);
            if (type.IsValueType && type.Assembly == typeof(Object).Assembly)
                return true;
            return !type.IsAbstract && !type.IsInterface && !typeof(Delegate).IsAssignableFrom(type)
                && type.IsDefined(typeof(SerializableAttribute), false) && !type.IsGenericTypeDefinition;
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            // A null field stays null in the clone here. Unity's serializer, outside
            // [SerializeReference], gives a null serializable class, array or list a new empty
            // instance.
            if (value == null)
                return null;
            var obj = value as Object;
            if (obj != null)
            {
                Object mapped;
                return map.TryGetValue(obj, out mapped) ? mapped : obj;
            }
            var type = value.GetType();
            if (type.IsValueType || value is string || depth >= MaxDepth)
                return value;
            var array = value as Array;
            if (array != null)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value)
                    list.Add(CopyValue(item, map, depth + 1));
                return list;
            }
            if (!type.IsDefined(typeof(SerializableAttribute), false))
                return value;
            var instance = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(value, instance, map, depth + 1);
            return instance;
        }
    }
}
