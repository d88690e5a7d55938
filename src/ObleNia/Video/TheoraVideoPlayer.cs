/*
 * Plays a Theora video, found by resource key, as a UI Graphic whose material texture shows the
 * decoded frames. The audio track is loaded separately as an .ogg clip and played through the
 * required AudioSource. Awake loads the clip, creates the material and builds the audio and video
 * player objects. Play fetches the raw video data, starts the decoder and a coroutine that
 * advances it every frame, pushes new textures to the material and raises OnFrameChanged. When the
 * decoder becomes invalid, the coroutine either restarts playback for looping or stops and calls
 * OnComplete. OnPopulateMesh draws a single quad sized to the frame or to the rect.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using UnityEngine.Events;
using ObleNia.ResourceSystem.Internal;
using ObleNia.Plugins.Theora;
using System.Collections;

namespace ObleNia.Video
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(AudioSource))]
	[DisallowMultipleComponent]
	public class TheoraVideoPlayer : Graphic, IVideoPlayer, IAnimationEntity
	{
		public AudioMixerGroup OutputAudioMixerGroup { get; set; }
		public RenderType renderType;
		public bool shaderConvert;
		public bool looping;
		public bool preview;
		public bool fitToTransform;
		public bool preserveAspect;

		[SerializeField]
		protected string videoKey;

		[SerializeField]
		[HideInInspector]
		private float _highlightIntensity = 0f;
		[SerializeField]
		[HideInInspector]
		private GartevikBlendMode _blendMode;
		[SerializeField]
		private bool _effectGrayscale = false;

		/// <summary>
		/// Created on first use by MaterialExtension. The three serialized fields above are its
		/// storage.
		/// </summary>
		private IMaterialExtension _materialExtension;

		/// <summary>
		/// Shader keyword that Play switches on or off to match shaderConvert.
		/// </summary>
		private const string KwConvertOn = "CONVERT_ON";

		private AudioClip _audioClip;
		private int _materialTextureId = 0;
		private AudioPlayer _audioPlayer = null;
		private TheoraVideo _videoPlayer = null;
		/// <summary>
		/// Set when the frame coroutine starts and cleared by Stop. It is read after the decode
		/// loop, so a looping player that was stopped does not restart.
		/// </summary>
		private bool _playing = false;
		private IEnumerator _updateProcess = null;
		/// <summary>
		/// Cached in Play and used by OnPopulateMesh. It stays zero until a video has started.
		/// </summary>
		private Vector2 _frameSize;

		private readonly OnFrameChangedEvent _onFrameChangedEvent = 
			new OnFrameChangedEvent();

		public float HighlightIntensity
		{
			get { return MaterialExtension.HighlightIntensity; }
			set { MaterialExtension.HighlightIntensity = value; }
		}

		public GartevikBlendMode Blend
		{
			get { return MaterialExtension.Blend; }
			set { MaterialExtension.Blend = value; }
		}

		public bool EffectGrayscale
		{
			get { return MaterialExtension.EffectGrayscale; }
			set { MaterialExtension.EffectGrayscale = value; }
		}

		public string VideoKey
		{
			get { return videoKey; }
			set { videoKey = value; }
		}

		public bool IsPlaying
		{
			get { return _videoPlayer != null && _videoPlayer.IsPlaying; }
		}

		public float Current
		{
			get { return _videoPlayer == null ? 0f : _videoPlayer.Current; }
		}

		public float Progress
		{
			get { return _videoPlayer == null ? 0f : _videoPlayer.Progress; }
		}

		/// <summary>
		/// Resumes a paused decoder together with its audio. Otherwise it fetches the raw data for
		/// videoKey and starts a new decode with a fresh frame coroutine. Returns false when there
		/// is no decoder, no resource, or the decoder refuses the data.
		/// </summary>
		public bool Play()
		{
			if (null == _videoPlayer)
			{				
				Debug.LogError("TheoraVideoPlayer: Video player is null.");
				return false;
			}

			if (IsPlaying)
				return true;

			if (_videoPlayer.Pause)
			{
				_audioPlayer.Pause = false;
				_videoPlayer.Pause = false;
				return true;
			}

			var r = ResourceSystem.ResManagerProvider.Get<ResourceSystem.IVideoResource>();
			var res = r.GetResource(videoKey);
			if (null == res)
				return false;

			if (!_videoPlayer.Play(res.RawData, renderType, shaderConvert, false))
			{
				Debug.LogError("TheoraVideoPlayer: Can't play video.");
				return false;
			}
				
			// The frame size can differ from one video to the next, so the vertices are marked
			// dirty and the quad is rebuilt at the new size.
			_frameSize = GetVideoFrameSize();
			material.SetTexture(_materialTextureId, _videoPlayer.Texture);
			
			if (shaderConvert)
				material.EnableKeyword(KwConvertOn);
			else if (material.IsKeywordEnabled(KwConvertOn))
				material.DisableKeyword(KwConvertOn);

			SetMaterialDirty();
			SetVerticesDirty();

			_updateProcess = UpdateVideoFrame();
			StartCoroutine(_updateProcess);

			return true;
		}

		public void Pause()
		{
			if (null != _videoPlayer && _videoPlayer.IsPlaying)
			{
				_audioPlayer.Pause = true;
				_videoPlayer.Pause = true;
			}
		}

		/// <summary>
		/// Acts only while the component is active. Play then either unpauses or starts over from
		/// the key.
		/// </summary>
		public void Resume()
		{
			if (this.IsActive())
				Play();
		}

		public void Cancel(bool callOnComplete)
		{
			if (!this.IsActive())
				return;

			var wasPlaying = IsPlaying;
			Stop();
			// The playing state is read before Stop, which clears it.
			if (callOnComplete && wasPlaying && !looping)
				OnComplete();
		}

		public System.Action OnComplete
		{
			get; set;
		}

		/// <summary>
		/// Halts the audio and the decoder but leaves the coroutine to end on its own.
		/// StopUpdateProcess also stops the coroutine.
		/// </summary>
		public void Stop()
		{
			if (_audioPlayer != null)
				_audioPlayer.Stop();

			if (null != _videoPlayer)
				_videoPlayer.Stop();

			_playing = false;
		}

		public UnityEvent<int, float> OnFrameChanged
		{
			get { return _onFrameChangedEvent; }
		}

		public Vector2 GetVideoFrameSize()
		{
			return (null != _videoPlayer) ? 
				new Vector2(_videoPlayer.FrameWidth, _videoPlayer.FrameHeight) : 
				Utils.vector2Zero;
		}

		public override Texture mainTexture
		{
			get { return (null != _videoPlayer) ? _videoPlayer.Texture : null; }
		}

		/// <summary>
		/// Builds one quad whose UVs span the whole texture. With fitToTransform the size is the
		/// rect's, truncated to whole units, and preserveAspect shrinks one side to the frame's
		/// ratio. For example, a 400x300 rect with a 1920x1080 frame gives k of about 1.78; since
		/// 400/300 is not above k, h becomes (int)(400/k) = 225. Without fitToTransform the native
		/// frame size is used.
		/// </summary>
		protected override void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();

			var r = rectTransform.rect;
			float w, h;

			if (fitToTransform)
			{
				w = (int)r.width;
				h = (int)r.height;

				if (preserveAspect)
				{
					float k = _frameSize.x / _frameSize.y;
					if (w / h > k)
						w = (int)(h * k);
					else
						h = (int)(w / k);
				}
			}
			else
			{
				w = _frameSize.x;
				h = _frameSize.y;
			}

			float x0, y0;
			var p = rectTransform.pivot;

			// The pivot picks the alignment on each axis. Below 0.5 the quad sticks to the min
			// edge, above 0.5 to the max edge, and at exactly 0.5 it is centred with truncation,
			// so a height of 300 and an h of 225 give yMin + 37.
			if (p.x < 0.5f)
				x0 = r.xMin;
			else if (p.x > 0.5f)
				x0 = r.xMax - w;
			else 
				x0 = r.xMin + (int)((r.width - w) / 2);

			if (p.y < 0.5f)
				y0 = r.yMin;
			else if (p.y > 0.5f)
				y0 = r.yMax - h;
			else
				y0 = r.yMin + (int)((r.height - h) / 2);

			var verts = new[]
			{
				new UIVertex{ color = color, position = new Vector3(x0, y0), uv0 = new Vector2(0f, 0f) },
				new UIVertex{ color = color, position = new Vector3(w + x0, y0), uv0 = new Vector2(1f, 0f) },
				new UIVertex{ color = color, position = new Vector3(w + x0, h + y0), uv0 = new Vector2(1f, 1f) },
				new UIVertex{ color = color, position = new Vector3(x0, h + y0), uv0 = new Vector2(0f, 1f) }
			};
			vh.AddUIVertexQuad(verts);
		}

		/// <summary>
		/// Canvas rebuilds are skipped unless a video is playing or preview is on.
		/// </summary>
		public override void Rebuild(CanvasUpdate update)
		{
			if (IsPlaying || preview)
				base.Rebuild(update);
		}

		/// <summary>
		/// Starts the audio with the clip, the video length and the looping flag. Each frame it
		/// then advances the decoder by Time.deltaTime together with the audio player's Update
		/// result. When the decoder reports a new frame, the texture is reassigned and
		/// OnFrameChanged is raised with the frame number and the current time.
		/// </summary>
		private IEnumerator UpdateVideoFrame()
		{
			_playing = true;

			_audioPlayer.OutputAudioMixerGroup = OutputAudioMixerGroup;
			_audioPlayer.Play(_audioClip, _videoPlayer.Length, looping);

			while (_videoPlayer.IsValid)
			{
				if (_videoPlayer.Update(Time.deltaTime, _audioPlayer.Update()))
				{
					material.SetTexture(_materialTextureId, _videoPlayer.Texture);
					SetMaterialDirty();
					OnFrameChanged.Invoke(_videoPlayer.Frame, _videoPlayer.Current);
				}

				yield return null;
			}
	
			// For looping, Play starts another coroutine while this one ends. Otherwise the player
			// stops, the coroutine reference is cleared and OnComplete runs if it is set.
			if (_playing && looping)
			{
				Play();
			}
			else
			{
				Stop();
				_updateProcess = null;
				if (null != OnComplete)
					OnComplete();
			}
		}

		/// <summary>
		/// Loads the audio first because that needs only VideoKey. Then it creates a private
		/// material from the Theora shader, applies the stored effect settings to it and builds the
		/// audio and video player objects.
		/// </summary>
		private void Initialization()
		{
			ReLoadAudio();
			material = new Material(Shader.Find("Gartevik/Video/Theora")) 
			{ 
				name = "Theora video material"
			};
			_materialTextureId = Shader.PropertyToID("_MainTex");
			MaterialExtension.Apply(material);
			_audioPlayer = new AudioPlayer(GetComponent<AudioSource>());
			_videoPlayer = new TheoraVideo();
		}

		private void ReLoadAudio()
		{
			if (null != _audioClip)
			{
				Resources.UnloadAsset(_audioClip);
				_audioClip = null;
			}

			// Uses the same path rule as the subtitles: the group's video folder plus the resource
			// name and ".ogg". When the language differs from the internal one, the path under
			// "Languages/" plus the language code is tried first.
			if (!CompositeKey.ValidateInputKey(VideoKey))
				return;

			var key = new CompositeKey(VideoKey);

			var srcPath = ResourceSystem.ResPathsProvider.Instance
				.GetResourcePath(
					ResourceSystem.ResourceType.Video,
					key.GroupName, true);

			if (null == srcPath || !key.HasResourceName)
				return;

			var resPath = srcPath + key.ResourceName + ".ogg";

			if (!string.Equals(AppGlobal.LangCodeInternal, AppGlobal.LangCode))
			{
				var path = TextUtils.Replace(
					resPath, "GameData",
					"Languages/" + AppGlobal.LangCode,
					System.StringComparison.OrdinalIgnoreCase);

				_audioClip = ResourceSystem.AssetBundlesManager.Instance
					.Load<AudioClip>(path);

				if (null != _audioClip)
					return;
			}

			_audioClip = ResourceSystem.AssetBundlesManager.Instance
				.Load<AudioClip>(resPath);
		}

		private void StopUpdateProcess()
		{
			if (null != _videoPlayer && _videoPlayer.IsValid)
				_videoPlayer.Stop();

			if (null != _audioPlayer)
				_audioPlayer.Stop();

			if (null != _updateProcess)
			{
				StopCoroutine(_updateProcess);
				_updateProcess = null;
			}
		}

		protected override void Awake()
		{
			base.Awake();
			Initialization();
		}
			
		/// <summary>
		/// The coroutine is stopped before the decoder is disposed and set to null, because a
		/// coroutine still running would read _videoPlayer on its next frame.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();
			StopUpdateProcess();
			UnloadAudio();
			DestroyVideoPlayer();
		}

		/// <summary>
		/// Built on first access with getter and setter pairs. The extension therefore reads and
		/// writes the material and the serialized highlight, blend and grayscale fields directly,
		/// so its settings persist through serialization.
		/// </summary>
		protected IMaterialExtension MaterialExtension
		{
			get
			{
				if (null == _materialExtension)
					_materialExtension = new VideoMaterialExtension(
						new Ref<Material>(() => material, x => material = x),
						new Ref<float>(() => _highlightIntensity, x => _highlightIntensity = x),
						new Ref<GartevikBlendMode>(() => _blendMode, x => _blendMode = x),
						new Ref<bool>(() => _effectGrayscale, x => _effectGrayscale = x));
				return _materialExtension;
			}
		}
		
		/// <summary>
		/// Stops any playback and reloads the audio for the current key. With preview on, it starts
		/// the new video and pauses it at once.
		/// </summary>
		public void ResourceChanged()
		{
			StopUpdateProcess();
			ReLoadAudio();
			if (preview)
			{
				Play();
				Pause();
			}
		}

		private void UnloadAudio()
		{
			if (null != _audioClip)
			{
				Resources.UnloadAsset(_audioClip);
				_audioClip = null;
			}
		}

		private void DestroyVideoPlayer()
		{
			if (null != _videoPlayer)
			{
				_videoPlayer.Dispose();
				_videoPlayer = null;
			}
		}

		private class OnFrameChangedEvent : UnityEvent<int, float>
		{
		}
	}
}
