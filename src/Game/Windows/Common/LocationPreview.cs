/*
 * Loads a preview sprite for a scene of the current chapter onto the attached GartevikImage and
 * unloads it when the object is destroyed. The key's group is the chapter name with "_preview"
 * appended and its item is the scene name. If the resource paths give no path for that group, Load
 * returns without loading anything or changing the image.
 */
using ObleNia.Chapters;
using ObleNia.ResourceSystem;
using ObleNia.ResourceSystem.Internal;
using ObleNia.ResourceSystem.Loading;
using ObleNia.UI;
using UnityEngine;

namespace Game.Windows.Common
{
    [RequireComponent(typeof(GartevikImage))]
    public class LocationPreview: MonoBehaviour
    {
        protected ResourceLoadTask loadTask;        
        
        public void Load(string sceneName, bool grayScale = false)
        {
            var preview = GetComponent<GartevikImage>();

            CompositeKey key = new CompositeKey(ChaptersManager.Instance.CurChapterName + "_preview", sceneName);

            string path = ResPathsProvider.Instance.GetResourcePath(ResourceType.Sprite,
                key.GroupName);

            if (string.IsNullOrEmpty(path))
                return;

            loadTask = new ResourceLoadTask(ResourceType.Sprite, key.FullKey, this);
            loadTask.Load();

            preview.SetSprite(key.FullKey, null, ResourceType.Sprite);
            if (grayScale)
            {
                // Grayscale is only ever switched on here; passing false leaves any earlier
                // setting as it was.
                preview.EffectGrayscale = true;
            }
        }

        protected void OnDestroy()
        {
            if (loadTask != null)
            { 
                loadTask.UnloadResource();
            }
        }
    }
}
