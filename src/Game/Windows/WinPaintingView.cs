/*
 * Shows a painting inside a frame chosen by the background sprite's aspect ratio. ShowPainting
 * must be called to set the painting. Load then loads the background sprite and the matching frame
 * UI resource, both tied to this window as recipient, and OnDestroy unloads both with the same
 * keys. When the painting is not yet assembled, a message for one found fragment or for all
 * fragments is shown along with a done button.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Paintings;
using ObleNia.Audio;
using ObleNia.ResourceSystem;
using ObleNia.ResourceSystem.Internal;
using ObleNia.UI;
using ObleNia.Windows;
using UnityEngine;

namespace Game.Windows
{
    public class WinPaintingView : WinBase
    {
        #region Fields
        [SerializeField] protected List<PaintingFrame> frames;
        [SerializeField] protected GartevikText foundOneMessage;
        [SerializeField] protected GartevikText foundAllMessage;
        [SerializeField] protected GartevikButton doneButton;
        [SerializeField] protected RectTransform previewArea;

        IPainting _painting;
        /// <summary>
        /// 1-based index into frames and into the frame resource name; -1 when no aspect matched.
        /// </summary>
        int _frameIndex; // start from 1
        PaintingFrame _activeFrame;
        ICompositeKey _resourceKey;
        #endregion


        #region Window overrides

        public override bool IsBackClickClose
        {
            get { return true; }
        }

        #endregion
        
        public void ShowPainting(IPainting painting, bool withAssembleEffect)
        {
            _painting = painting;
            if (withAssembleEffect)
            {
                SoundPlayer.Instance.Play("common:painting_assemble");
            }
            Load();
        }

        protected override void OnDestroy()
        {
            DestroyResources();
            base.OnDestroy();
        }
        

        #region Frame resources
        void Load()
        {
            IResManager<IGraphSpriteResource> spriteResources = ResManagerProvider.Get<IGraphSpriteResource>();
            // The key combines the painting name with a background part.
            _resourceKey = new CompositeKey(_painting.Name, "background");
            // DestroyResources must unload it with the same key and recipient.
            spriteResources.LoadResource(_resourceKey.FullKey, recipient: this);
            IGraphSpriteResource background = spriteResources.GetResource(_resourceKey.FullKey);

            // Select frame type
            Sprite sprite = background.LoadedSprite.sprite;
            float aspect = sprite.rect.width / sprite.rect.height;
            _frameIndex = SelectFrame(aspect);
            if (_frameIndex < 1)
            {
                Debug.LogErrorFormat("{0}: Can't select frame type {1}.", GetType().Name, aspect);
                return;
            }
            // Checks the 1-based index against the serialized frames list, so index 2 needs at
            // least two frames.
            if (_frameIndex - 1 >= frames.Count)
            {
                Debug.LogErrorFormat("{0}: Can't create frame with index {1}.", GetType().Name, _frameIndex);
                return;
            }
            {
                IResManager<IGraphUiResource> uiResources = ResManagerProvider.Get<IGraphUiResource>();
                // FrameResoureKey is built from _frameIndex, so the index must be set before this
                // call and unchanged until DestroyResources.
                uiResources.LoadResource(FrameResoureKey, recipient: this);

                // Activate frame
                _activeFrame = frames[_frameIndex - 1];
                _activeFrame.ApplyPainting(_painting, _resourceKey, previewArea.sizeDelta);

                ApplyPreviewGameObjects();
            }

        }

        int SelectFrame(float aspect)
        {
            // The aspect is truncated to tenths: 1.333 gives 13 and frame 2, 1.5 gives 15 and
            // frame 1, and 1.77 gives 17 and no frame.
            var iAspect = Mathf.RoundToInt(Mathf.FloorToInt(aspect * 10f));
            if (iAspect == 13)
            {
                return 2;
            }
            if (iAspect == 15)
            {
                return 1;
            }
            return -1;
        }

        void ApplyPreviewGameObjects()
        {
            if (_painting.Assembled)
            {
                return;
            }

            // Zero free fragments means all have been found, which plays a sound and shows the
            // complete message.
            if (_painting.FreeFragments == 0)
            {
                SoundPlayer.Instance.Play("common:painting_found_all");
                foundAllMessage.gameObject.SetActive(true);
            }
            else
            {
                foundOneMessage.gameObject.SetActive(true);
            }
            doneButton.gameObject.SetActive(true);
        }

        void DestroyResources()
        {
            // Unloads with the same keys and recipient used in Load.
            IResManager<IGraphSpriteResource> spriteResources = ResManagerProvider.Get<IGraphSpriteResource>();
            spriteResources.UnLoadResource(_resourceKey.FullKey, recipient: this);

            IResManager<IGraphUiResource> uiResources = ResManagerProvider.Get<IGraphUiResource>();
            uiResources.UnLoadResource(FrameResoureKey, recipient: this);
        }

        string FrameResoureKey
        {
            // Zero-padded to two digits, so index 2 gives painting_frame02.
            get { return string.Format("painting_frame{0:D2}", _frameIndex); }
        }
        #endregion
    }
}
