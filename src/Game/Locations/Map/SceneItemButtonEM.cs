/*
 * Button scene item that re-enables its sprite renderer before the base disabled-state handling
 * runs.
 */
using ObleNia.Scene.SceneItems;
using UnityEngine;

namespace Game.Locations.Map
{
    public class SceneItemButtonEM : SceneItemButton
    {
        public SceneItemButtonEM()
        {}

        protected override void SetDisabledState(bool value)
        {
            spriteRenderer.enabled = true;
            base.SetDisabledState(value);
        }
    }
}
