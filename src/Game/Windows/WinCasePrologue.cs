/*
 * Shows the current chapter's localized title over a looping mist video. Show loads the video
 * resource, owned by this window, and starts playback. OnDestroy stops the video and releases the
 * same resource key before base cleanup.
 */
using ObleNia;
using ObleNia.Chapters;
using ObleNia.ResourceSystem;
using ObleNia.Video;
using ObleNia.Windows;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Windows
{
    public class WinCasePrologue : WinBase
    {
        [SerializeField]
        protected TheoraVideoPlayer mistVideo;
        [SerializeField]
        protected Text messageText;

        public void Show()
        {
            messageText.text = Locale.GetString(ChaptersManager.Instance.CurChapter.Name);

            // Loaded with this window as the owner; OnDestroy unloads with the same key and owner.
            ResManagerProvider.Get<IVideoResource>().LoadResource(mistVideo.VideoKey, this, false, true);

            mistVideo.gameObject.SetActive(true);
            mistVideo.Play();
        }

        protected override void OnDestroy()
        {
            // Playback is stopped before the resource is unloaded.
            mistVideo.Stop();

            ResManagerProvider.Get<IVideoResource>().UnLoadResource(mistVideo.VideoKey, this, false, true);
            

            base.OnDestroy();
        }
    }
}
