/*
 * Sprite holder with material properties; sprite name, group and resource type can be set together
 * or one at a time, and ApplySprite takes a logging flag.
 */
using UnityEngine;

using ObleNia.ResourceSystem;

namespace ObleNia
{
    public interface IGartevikGraph: IMaterialProperties
    {
        void SetSprite(string spriteName, string groupName, ResourceType resType);

        string Sprite { get; set; }

        string Group { get; }

        ResourceType ResType { get; }

        void SetSpriteName(string spriteName);

        void SetGroupName(string groupName);

        void SetResType(ResourceType resType);

        void ApplySprite(bool showLog);
    }
}
