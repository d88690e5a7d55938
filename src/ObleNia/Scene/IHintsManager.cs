/*
 * Creates and cancels hint animations for scene items, addressed by id or by item, and exposes the
 * hinted ids and items.
 */
using ObleNia.Scene.SceneItems;
using System.Collections.Generic;
using UnityEngine.Events;

namespace ObleNia.Scene
{
    public interface IHintsManager
    {
        ICollection<int> HintedItemsIds { get; }
        ICollection<ISceneItem> HintedItems { get; }

        /// <summary>
        /// onComplete receives an int and a bool, and layerCamera defaults to an empty string.
        /// </summary>
        void CreateHintAnimation(int itemId, System.Action<int, bool> onComplete = null, string layerCamera = "");
        void CreateHintAnimation(ISceneItem item, System.Action<int, bool> onComplete = null, string layerCamera = "");

        void CancelHintAnimation(int itemId);
        void CancelHintAnimation(ISceneItem item);
    }
}
