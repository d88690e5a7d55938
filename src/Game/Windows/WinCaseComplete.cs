/*
 * Plays the case-completed sequence. A caption scales up from half size and holds for a few
 * seconds, then shrinks away while the background fades in. Next it shows the chapter announcement
 * (a sprite and/or localized text), or a stay-tuned panel for the configured last case, or closes
 * if there is nothing to show. Either panel fades in, allows closing, stays up for a time that
 * grows with the text length, then fades out and closes the window. The announcement sprite loaded
 * in Initialize is released in OnDestroy.
 */
using ObleNia;
using ObleNia.Audio;
using ObleNia.Chapters;
using ObleNia.ResourceSystem;
using ObleNia.UI;
using ObleNia.Windows;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Windows
{
    public class WinCaseComplete : WinBase
    {
        [SerializeField]
        protected RectTransform backImage;
        [SerializeField]
        protected RectTransform captionImage;

        [SerializeField]
        protected CanvasGroup announcementPanel;
        [SerializeField]
        protected GartevikImage announcementImage;
        [SerializeField]
        protected GartevikText announcementText;
        [SerializeField]
        protected GartevikText extraText;

        [SerializeField]
        protected CanvasGroup stayTunedPanel;

        /// <summary>
        /// Caption timings in seconds: 1 to scale up, 3 to hold, then 1 for the shrink and the
        /// background fade.
        /// </summary>
        private const float UpscaleTime = 1;
        private const float WaitTime = 3;
        private const float DownscaleTime = 1;

        /// <summary>
        /// Panel timings: 1 to fade in and 1 to fade out; the hold between them is WaitTimeAn plus
        /// text length divided by WaitTimeAnCps, so a 50-character text holds for 3 + 50/25 = 5
        /// seconds.
        /// </summary>
        private const float ShowTimeAn = 1;
        private const float WaitTimeAn = 3;
        private const float WaitTimeAnCps = 25;
        private const float HideTimeAn = 1;

        private string _announcementImgName;
        private string _announcementText;
        /// <summary>
        /// Stays false until a panel has fully faded in; until then OnClosePressed ignores the
        /// close button.
        /// </summary>
        private bool _flagAllowClose;

        /// <summary>
        /// Picks the follow-up step before any animation starts, so the caption tween's completion
        /// handler only has to check whether one was chosen.
        /// </summary>
        protected override void Initialize(params object[] args)
        {
            _flagAllowClose = false;
            _announcementImgName = null;
            _announcementText = null;
            System.Action onCaptionAnimComplete = null;

            var curChapter = ChaptersManager.Instance.CurChapterName;
            if (!string.IsNullOrEmpty(curChapter))
            {
                var resManager = ResManagerProvider.GetManager<IGraphSpriteResManager>();
                _announcementImgName = curChapter + "_announcement:background";
                // If the sprite fails to load, the name is cleared so ShowAnnouncement hides the
                // image and OnDestroy does not unload something that was never loaded.
                if (!resManager.LoadResource(_announcementImgName, this, false, false))
                {
                    _announcementImgName = null;
                }

                Locale.TryGetString(curChapter, out _announcementText);

                // Any announcement content, whether text or image, takes priority over the
                // stay-tuned panel.
                if (_announcementText != null || _announcementImgName != null)
                {
                    onCaptionAnimComplete = ShowAnnouncement;
                }
                else if (LuaAppConfig.Get("last_case_name", (string) null) == curChapter)
                {
                    onCaptionAnimComplete = ShowStayTuned;
                }
            }

            announcementPanel.gameObject.SetActive(false);
            stayTunedPanel.gameObject.SetActive(false);

            // The caption starts at half scale and grows to full size over UpscaleTime.
            captionImage.localScale = new Vector3(0.5f, 0.5f, 1f);
            LeanTween.scale(captionImage, Utils.vector3One, UpscaleTime).setOnComplete(() =>
            {
                // Both tweens share the WaitTime delay, so the background fade and the caption
                // shrink begin together 3 seconds after the upscale ends.
                LeanTween.alpha(backImage, 1, DownscaleTime).setDelay(WaitTime);
                LeanTween.scale(captionImage, Utils.vector3Zero, DownscaleTime).setDelay(WaitTime).setOnComplete(() =>
                {
                    // With a follow-up, the caption is hidden and the follow-up runs; without one,
                    // the window closes as soon as the caption has shrunk to zero.
                    if (onCaptionAnimComplete != null)
                    {
                        captionImage.gameObject.SetActive(false);
                        onCaptionAnimComplete();
                    }
                    else
                        WmCloseMethod(this.WinId);
                });
            });
            SoundPlayer.Instance.Play("common:case_completed");
        }

        private void ShowAnnouncement()
        {
            announcementPanel.gameObject.SetActive(true);
            if (_announcementText != null)
            {
                announcementText.text = _announcementText;
            }
            else
            {
                // Missing parts are hidden, so a text-only or image-only announcement shows just
                // what exists.
                announcementText.gameObject.SetActive(false);
            }
            if (_announcementImgName != null)
            {
                announcementImage.SetSprite(_announcementImgName);
            }
            else
            {
                announcementImage.gameObject.SetActive(false);
            }
            SmoothShow(announcementPanel);
        }

        private void ShowStayTuned()
        {
            stayTunedPanel.gameObject.SetActive(true);
            SmoothShow(stayTunedPanel);
        }

        private void SmoothShow(CanvasGroup obj)
        {
            // Alpha is reset to 0 so the fade always starts from invisible, whatever the prefab's
            // value.
            obj.alpha = 0;
            LeanTween.value(obj.gameObject, value => { obj.alpha = value; }, 0, 1, ShowTimeAn).setOnComplete(() =>
            {
                _flagAllowClose = true;
                // The stay-tuned path is chosen only when the announcement text is null, so there
                // the length is 0 and the hold is exactly WaitTimeAn.
                var textLength = _announcementText != null ? _announcementText.Length : 0;
                LeanTween.value(obj.gameObject, value => { obj.alpha = value; }, 1, 0, HideTimeAn)
                    .setDelay(WaitTimeAn + textLength/WaitTimeAnCps).setOnComplete(() =>
                    {
                        WmCloseMethod(this.WinId);
                    });
            });
        }

        protected override void OnClosePressed()
        {
            if (_flagAllowClose)
                Close();
        }

        /// <summary>
        /// Releases the announcement sprite with the same key and owner used to load it; skipped
        /// when loading failed or no chapter was set.
        /// </summary>
        protected override void OnDestroy()
        {
            if (_announcementImgName != null)
            {
                var resManager = ResManagerProvider.GetManager<IGraphSpriteResManager>();
                resManager.UnLoadResource(_announcementImgName, this, false, true);
            }

            base.OnDestroy();
        }
    }
}
