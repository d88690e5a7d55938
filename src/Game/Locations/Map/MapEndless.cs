/*
 * Endless-mode map that scrolls horizontally, with a parallax background and a lamp kept at the
 * view's right edge. On first activation it derives camera limits from the "@background" size and
 * places the camera at its leftmost x. Later activations restore the saved camera position. Each
 * drag saves the camera position and repositions the back and lamp items.
 */
using System;
using ObleNia;
using ObleNia.CameraTools;
using ObleNia.Chapters;
using ObleNia.Scene;
using ObleNia.Scene.SceneItems;
using UnityEngine;

namespace Game.Locations.Map
{
    public class MapEndless : MapAbstract
    {
        [SerializeField]
        protected SceneItemSprite backItem;

        [SerializeField]
        protected SceneItemSprite lampItem;

        bool _camInited;
        Vector3 _cameraPosition;
        float _camMinX;
        float _camMaxShift;
        float _backMaxShift;

        public MapEndless() 
			: base()
		{}

        public override Vector2 Size
        {
            get { return SceneItemsCollection.Get("@background").Size; }
        }

        protected override void _onInit()
		{
			base._onInit();
            foreach (var evt in SceneItemsCollection.Objects)
            {
                var card = evt as SceneItemEmLocCard;
                if (card != null)
                {
                    card.Initialize(LuaHelper);
                }
            }
		}

        protected override void _onActivate()
        {
            base._onActivate();
            if (_camInited)
            {
                CameraManager.ActiveCamera.transform.position = _cameraPosition;
            }
            else
            {
                _camInited = true;
                float camWorldWidth = CameraManager.GetCameraWorldRect(CameraManager.ActiveCamera).width;

                float sizeX = Size.x;
                // Example: camera width 10, map 50 and back 30 give camMinX 5, camMaxShift 40 and
                // backMaxShift 20.
                _camMinX = (float)Math.Ceiling(camWorldWidth/2);
                _camMaxShift = sizeX  - camWorldWidth;
                _backMaxShift = backItem.Size.x - camWorldWidth;

                _cameraPosition = CameraManager.ActiveCamera.transform.position;
                _cameraPosition.x = _camMinX;
                CameraManager.ActiveCamera.transform.position = _cameraPosition;
            }

            UpdateBackPos();
        }

        protected override void OnSceneDrag(Vector2 vector)
        {
            base.OnSceneDrag(vector);

            _cameraPosition = CameraManager.ActiveCamera.transform.position;
            UpdateBackPos();
            UpdateLampPos();
        }

        void UpdateBackPos()
        {
            // With those numbers, a camera at 25 gives diff 20 and back x = 20-20/40*20 = 10. The
            // back therefore moves at 1-backMaxShift/camMaxShift of the camera's speed, here half.
            float diff = _cameraPosition.x - _camMinX;
            
            var pos = backItem.Position;
            pos.x = diff - diff/_camMaxShift*_backMaxShift;
            backItem.Position = pos;
            UpdateLampPos();
        }

        void UpdateLampPos()
        {
            Rect worldRect = CameraManager.GetCameraWorldRect(CameraManager.ActiveCamera);

            var pos = lampItem.Position;
            // Puts the lamp one lamp width left of the camera view's right edge on every update.
            pos.x = worldRect.xMax - lampItem.Size.x;
            lampItem.Position = pos;
        }
    }
}
