/*
 * A ScriptableObject asset that holds layout rectangles (position, width, height) in nested
 * serializable dictionaries: an outer string key, an inner string key, then a Vector2 key.
 */
using System;
using UnityEngine;


namespace ObleNia.Scene
{
    public class SceneData : ScriptableObject
    {
        [Serializable] public class LayoutData
        {
            [SerializeField] public Vector2 position;
            [SerializeField] public float width;
            [SerializeField] public float height;
        }

        [Serializable] public class ResolutionData : SerializableDictionary<Vector2, LayoutData> { }
        [Serializable] public class LocaleData : SerializableDictionary<string, ResolutionData> { }
        [Serializable] public class LocaleDataDict : SerializableDictionary<string, LocaleData> { }

        [SerializeField] public LocaleDataDict layouts = new LocaleDataDict();
    }   
}
