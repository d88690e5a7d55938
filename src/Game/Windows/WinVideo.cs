/*
 * Full-screen video window. Play pauses the music, loads the video resource with this window as
 * owner, routes the player's audio to the sounds mixer group and starts playback. Update closes
 * the window once the player reports it is not playing; OnClose resumes the music, and OnDestroy
 * stops the player and releases the resource.
 */
using ObleNia;
using ObleNia.Audio;
using ObleNia.ResourceSystem;
using ObleNia.Video;
using ObleNia.Windows;
using UnityEngine;

namespace Game.Windows
{
	public class WinVideo : WinBase
	{
		[SerializeField]
		protected TheoraVideoPlayer player;

        private string _resourceKey;

		public void Play(string videoKey)
		{
			MusicPlayer.Instance.Pause(true, true);
            _resourceKey = videoKey;
            // The resource is requested before the player gets the key and starts.
            LoadResource();
			player.VideoKey = videoKey;
			player.gameObject.SetActive(true);
            player.OutputAudioMixerGroup = AudioGroupManager.Instance.Sounds.Group;
			player.Play();
		}

        private void LoadResource()
	    {
	        ResManagerProvider.Get<IVideoResource>().LoadResource(_resourceKey, this);
	    }

        private void UnLoadResource()
        {
            ResManagerProvider.Get<IVideoResource>().UnLoadResource(_resourceKey, this);
        }

        protected void Update()
        {
            // Checked every frame, so the end of playback, or a player that is stopped, closes the
            // window.
            if (player.IsPlaying == false)
                Close();
        }

	    public override void OnClose()
	    {
            MusicPlayer.Instance.Pause(false, true);
            base.OnClose();
	    }

	    protected override void OnDestroy()
        {
            player.Stop();
            UnLoadResource();
            base.OnDestroy();
        }
	}
}
