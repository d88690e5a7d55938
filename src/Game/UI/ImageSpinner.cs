/*
 * Plays a looping frame animation on one image while visible, picking a frame from elapsed time
 * and loading the sprite named by that frame's index from spinnerResGroup. Show restarts at frame
 * 0, and Hide stops updates and clears the sprite.
 */
using UnityEngine;
using ObleNia.ResourceSystem;
using ObleNia.UI;

namespace Game.UI
{
    public class ImageSpinner : MonoBehaviour
    {
        public GartevikImage           outputImage;
        public string               spinnerResGroup;
        public ResourceType         spinnerResType;
        public int                  frames;
        public float                loopTime;

        bool    _visisble;
        float   _timer;
        int     _lastFrame;

        public void Show()
        {
            _visisble = true;
            _timer = 0f;
            // -1 matches no real frame, so SetFrame loads a sprite right away on Show.
            _lastFrame = -1;
            SetFrame();
        }

        public void Hide()
        {
            _visisble = false;
            outputImage.ResetSprite();
        }

        #region Unity methods
        protected void Update()
        {
            if (_visisble)
            {
                _timer += Time.deltaTime;

                if (_timer > loopTime)
                {
                    // Subtracting instead of resetting to zero keeps the overshoot, so the loop
                    // phase does not drift.
                    _timer -= loopTime;
                }

                SetFrame();
            }
        }
        #endregion

        void SetFrame()
        {
            // Example: frames 8, loopTime 1 and _timer 0.3 give floor(2.4) = 2, so sprite "2" is
            // loaded. The sprite is set again only when this index changes.
            int currentFrame = Mathf.FloorToInt((_timer * frames) / loopTime);
            if (currentFrame != _lastFrame)
            {
                outputImage.SetSprite(currentFrame.ToString(), spinnerResGroup, spinnerResType);
                _lastFrame = currentFrame;
            }
        }
    }
}
