/*
 * Moves the screwdriver sprite and its shadow between loose and seated states and tests whether it
 * is near a screw center. Seating scales the sprite and aligns its head with the screw; taking it
 * off restores the scale. The shadow's local offset switches between its offset as placed in the
 * scene (seated) and the configured offset (loose).
 */
using ObleNia.Scene.SceneItems;
using UnityEngine;
namespace MiniGames.OpenVent {
    public class Screwdriver {
        public SceneItemSprite screwdriver;

        private SceneItemSprite _shadow;

        private readonly float _radius;
        private readonly float _zoomOnScrew;

        private readonly Vector2 _offsetShadowDuringMove;
        private readonly Vector2 _offsetShadowOnScrew;

        public Screwdriver(SceneItemSprite screwdriver, SceneItemSprite shadow, float radius, float zoom, Vector2 offsShadow) {
            this.screwdriver = screwdriver;
            _shadow = shadow;

            _radius = radius;
            _zoomOnScrew = zoom;

            // The shadow's local position as placed in the scene is kept as its seated offset.
            _offsetShadowOnScrew = _shadow.LocalPosition;
            _offsetShadowDuringMove = offsShadow;
        }

        public void ResetScrewdriver() {
            screwdriver.Active = false;
            _shadow.LocalPosition = _offsetShadowDuringMove;
        }

        /// <summary>
        /// Without isUnscrewing, the distance is measured from the head, the point one sprite
        /// height along y from Position, and pos is not used; with it, the distance is measured
        /// from pos.
        /// </summary>
        public bool IsOnScrew(Vector2 center, Vector2 pos, bool isUnscrewing = false) {
            if(!isUnscrewing) {
                Vector2 head;
                {
                    var pos2 = screwdriver.Position;
                    head = new Vector2(pos2.x, screwdriver.Position.y + screwdriver.Size.y);
                }

                if((center - head).magnitude <= _radius) {
                    return true;
                }
            }
            else {
                if((center - pos).magnitude <= _radius) {
                    return true;
                }
            }

            return false;
        }

        public void SetUpScrewdriver(Vector2 centerScrew) {
            screwdriver.Scale = _zoomOnScrew * Vector2.one;
            // Moves the sprite so its head point, as IsOnScrew computes it, lands on the screw
            // center.
            screwdriver.Position = centerScrew - new Vector2(0, screwdriver.Size.y);

            _shadow.LocalPosition = _offsetShadowOnScrew;
        }

        public void TakeOffScrewdriver() {
            screwdriver.Scale = Vector2.one;
            // The position shifts by half the size times (1 - zoom); with size (40, 100) and zoom
            // 1.2 it moves by (4, 10).
            screwdriver.Position -= screwdriver.Size * (1f - _zoomOnScrew) * 0.5f;

            _shadow.LocalPosition = _offsetShadowDuringMove;
        }

        public void HideScrewdriver() {
            screwdriver.Active = false;
        }
    }
}
