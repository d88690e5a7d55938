/*
 * Holds one created sprite with its atlas materials and the profile, resource type, language and
 * group it was loaded with; GraphResource creates these as DontSave objects.
 */
using UnityEngine;

namespace ObleNia.ResourceSystem
{
    public class LoadedSprite : ScriptableObject
    {
        [SerializeField]
        public Sprite sprite;
        [SerializeField]
        public Material spriteMaterial;
        [SerializeField]
        public Material uiMaterial;
        [SerializeField]
        public GraphProfile profile;
        [SerializeField]
        public ResourceType type;
        [SerializeField]
        public string language;
        [SerializeField]
        public string groupName;
    }
}
