/*
 * Wraps an ink bottle sprite with its shadow, its lock ribbon and a Point number, and its methods
 * only toggle the visibility of those sprites.
 */
using ObleNia.Scene.SceneItems;
using ObleNia.Types;

namespace MiniGames.InkSamples
{
    public class Ink
    {
        public SceneItemSprite bottle;
        private readonly SceneItemSprite _lockRibbon;
        private readonly SceneItemSprite _shadow;
        public Point number;

        public Ink(SceneItemSprite bottle, SceneItemSprite shadow, Point number, SceneItemSprite lockRibbon)
        {
            this.bottle = bottle;
            _shadow = shadow;
            this.number = number;
            _lockRibbon = lockRibbon;
        }

        /// <summary>
        /// Hides the ribbon and clears the bottle highlight, but leaves the bottle and shadow
        /// visibility unchanged.
        /// </summary>
        public void ResetInk()
        {
            _lockRibbon.Active = false;
            bottle.HighlightIntensity = 0f;
        }

        public void Lock()
        {
            _lockRibbon.Active = true;
        }

        public void ShadowActive(bool active)
        {
            _shadow.Active = active;
        }

        public void ShowBottle()
        {
            bottle.Active = true;
        }

        public void HideBottle()
        {
            bottle.Active = false;
        }
}
}
