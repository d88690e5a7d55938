using ObleNia.ResourceSystem;
using ObleNia.ResourceSystem.Internal;
using ObleNia.UI;
using UnityEngine;

namespace Game.UI
{
    /// <summary>
    /// Loads one single-sprite resource, groupName:SpriteName, into the GartevikImage beside it on
    /// Load, and releases it on Unload; this component is the recipient that holds the resource.
    /// </summary>
    [RequireComponent(typeof(GartevikImage))]
    public class SingleSpriteLoaderHelper : MonoBehaviour
    {
        [SerializeField] protected string groupName;
        [SerializeField] protected string spriteName;

        public string SpriteName { get { return spriteName; } }

        private string Key { get { return new CompositeKey(groupName, spriteName).FullKey; } }

        private GartevikImage Image { get { return GetComponent<GartevikImage>(); } }

        public void Load()
        {
            ResManagerProvider.Get<IGraphSpriteResource>().LoadResource(Key, this);
            Image.SetSprite(Key, null, ResourceType.Sprite);
        }

        public void Unload()
        {
            ResManagerProvider.Get<IGraphSpriteResource>().UnLoadResource(Key, this);
        }

        public void ResetImage()
        {
            Image.ResetSprite();
        }
    }
}
