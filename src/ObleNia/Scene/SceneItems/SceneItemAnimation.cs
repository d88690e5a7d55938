/*
 * A scene item component that plays a playlist of animation blocks on its SpriteRenderer.
 * OrderedInit fetches the renderer and the base position, then calls Load. Load loads every
 * serialized block, pairs each settings entry with its block by name to form the playlist, and
 * primes the first block. Update feeds frame time through the current block and carries leftover
 * time into the next one. It also keeps a playlist-wide frame counter and applies global loops and
 * ping-pong before it stops and raises OnComplete. Each visible change goes through OnNextFrame,
 * and material options go to a lazily built material extension.
 */
using System;
using System.Collections.Generic;
using ObleNia.Scene.SceneItems.Animation;
using ObleNia.ResourceSystem;
using ObleNia.ResourceSystem.Loading;
using UnityEngine;
using UnityEngine.Events;

using ISceneItemAnimation = ObleNia.Scene.SceneItems.Animation.ISceneItemAnimation;


namespace ObleNia.Scene.SceneItems
{
    [DisallowMultipleComponent, RequireComponent(typeof(SpriteRenderer)), ExecuteInEditMode]
    public class SceneItemAnimation : SceneItemAbstract, ISceneItemAnimation, ILoadingQueueBuilder, IAnimationHandlerRegistar, IAnimationEntity, IFrameAnimation, IMaterialProperties
    {
        #region MATERIAL PARAMS

        [SerializeField, HideInInspector] private float _highlightIntensity;
        [SerializeField, HideInInspector] private GartevikBlendMode _blendMode;
        [SerializeField, HideInInspector] private bool _effectGrayscale;
        
        private IMaterialExtension _materialExtension;

        /// <summary>
        /// These forward to MaterialExtension, which is built over Ref wrappers of the serialized
        /// fields above.
        /// </summary>
        public float HighlightIntensity { get { return MaterialExtension.HighlightIntensity; } set { MaterialExtension.HighlightIntensity = value; } }
        public GartevikBlendMode Blend { get { return MaterialExtension.Blend; } set { MaterialExtension.Blend = value; } }
        public bool EffectGrayscale { get { return MaterialExtension.EffectGrayscale; } set { MaterialExtension.EffectGrayscale = value; } }

        #endregion MATERIAL PARAMS

        /// <summary>
        /// Pairs one settings entry with the block it names; several entries may share one block.
        /// </summary>
        private class AnimationPlaylistItem
        {
            public AnimationPlaylistItem(IAnimationBlockSettings settings, IAnimationBlock block)
            {
                Settings = settings;
                Block = block;
            }

            public IAnimationBlockSettings Settings { get; private set; }
            public IAnimationBlock Block { get; private set; }
        }
        
        #region Data vars

        /// <summary>
        /// Passed to each block as its global speed multiplier.
        /// </summary>
        [SerializeField]
        private float _speed;
        [SerializeField]
        private bool _reverse;
        [SerializeField]
        private bool _pingPong;
        /// <summary>
        /// Count of whole-playlist loops; a value below 1 makes the playlist repeat until it is
        /// stopped.
        /// </summary>
        [SerializeField]
        private int _loops;

        [SerializeField]
        private bool _autoStart;
        /// <summary>
        /// When set, the last frame stays visible after Stop, and Restart or Load show the first
        /// frame even without playing.
        /// </summary>
        [SerializeField]
        private bool _showStoped;

        [SerializeField]
        protected List<AnimationBlockSettings> animationBlockSettings;
        [SerializeField]
        protected List<AnimationBlock> blocks;
        /// <summary>
        /// Used as BasePosition only when no LayoutPosition component is present at init.
        /// </summary>
        [SerializeField]
        protected Vector2 basePosition;

        #endregion
        
        #region Run-time vars

        private List<AnimationPlaylistItem> _playlistItems;
        private readonly UnityEvent _onAnimationEndHandler = new UnityEvent();

        /// <summary>
        /// Sum of the playlist blocks' logical frame counts; _currFrame is an index across that
        /// whole playlist.
        /// </summary>
        private int _allFrames;
        private bool _play;
        private bool _pause;
        private int _currFrame;
        private int _currBlock;
        private int _currLoop;
        /// <summary>
        /// Playlist direction for the current global loop; it starts from _reverse and is flipped
        /// by ping-pong.
        /// </summary>
        private bool _currReverse;
        private Vector2 _size;
        /// <summary>
        /// _size is the current frame's scaled size; _allframesSize is the unscaled far corner over
        /// all frames of all blocks.
        /// </summary>
        private Vector2 _allframesSize;

        private SpriteRenderer _spriteRenderer;
        #endregion
        
        #region properties

        public float Speed { get { return _speed; } set { _speed = value; } }
        public bool Reverse
        {
            get
            {
                return _reverse;
            }
            set
            {
                // Changing direction mid-play turns the current block around in place instead of
                // restarting it.
                if (_play && _currReverse != value)
                {
                    var blockData = GetCurrentPlaylistItem();
                    blockData.Block.ToggleReverse();
                }
                _reverse = value;
                _currReverse = value;
            }
        }
        public bool PingPong { get { return _pingPong; } set { _pingPong = value; } }
        public int Loops { get { return _loops; } set { _loops = value; } }
        public bool AutoStart { get { return _autoStart; } set { _autoStart = value; } }
        public bool ShowStoped { get { return _showStoped; } set { _showStoped = value; } }

        void IAnimationEntity.Pause()
        {
            Pause = true;
        }

        public void Resume()
        {
            Pause = false;
        }

        public void Cancel(bool callOnComplete)
        {
            Stop();
            // OnComplete is raised only for finite loop counts.
            if (callOnComplete && _loops > 0 && OnComplete != null)
            {
                OnComplete();
            }
        }

        public Action OnComplete { get; set; }
        public Action<object, object> OnAnimationComplete { get; set; }

        #endregion
        
        #region Runtime commands

        public void Play()
        {
            ResetVariables();

            var blockData = GetCurrentPlaylistItem();
            if (blockData != null)
            {
                // Starts from the first block, or from the last one when reversed, and shows that
                // frame at once.
                blockData.Block.Play(blockData.Settings, _speed, _currReverse);
                _play = true;
                _pause = false;
                OnNextFrame();
            }
        }

        public void Stop()
        {
            if (!_play)
            {
                return;
            }
            _play = false;
            // The end handler fires on every stop from a playing state, whether the animation
            // finished, was cancelled or was stopped directly.
            _onAnimationEndHandler.Invoke();

            if (_showStoped)
            {
                return;
            }

            // Clears the renderer and returns to the base position, unless ShowStoped keeps the
            // last frame on screen.
            _spriteRenderer.sprite = null;
            _spriteRenderer.material = null;

            Position = BasePosition;
        }

        public void Restart()
        {
            ResetVariables();
               
            var blockData = GetCurrentPlaylistItem();
            if (blockData != null)
            {

                blockData.Block.Play(blockData.Settings, _speed, _currReverse);
                // Rewinds and primes the first block but leaves playback stopped until Play is
                // called.
                _play = false;
                _pause = false;
                if (_showStoped)
                {
                    OnNextFrame();
                }
            }
        }

        public int CurrentFrame { get { return _currFrame; } }

        public int GetTotalFramesCount(bool withGlobalLoops = false)
        {
            // Example: with global loops, 3 loops of 20 frames gives 60.
            return withGlobalLoops ? _loops * _allFrames : _allFrames;
        }

        public bool IsPlaying()
        {
            return _play;
        }

        public UnityEvent OnAnimationEndHandler { get { return _onAnimationEndHandler; } }

        /// <summary>
        /// Spans from BasePosition to the scaled far corner of all frames.
        /// </summary>
        public Rect AnimationRect { get { return new Rect(BasePosition, new Vector2(_allframesSize.x * Scale.x, _allframesSize.y * Scale.y)); } }
        
        public bool Pause { get { return _pause; } set { _pause = value; } }

        public Vector2 BasePosition { get; set; }
        #endregion
        
        protected virtual void Update()
        {
            if (!_play || _pause)
            {
                return;
            }

            var forceStart = false;
            // One frame's delta is spent across as many block steps as it covers. UpdateFrame
            // returns the unspent time, and the loop ends when none is left.
            var time = Time.deltaTime;

            var changed = false;
            while (time > 0)
            {
                var isFinished = false;

                var blockData = GetCurrentPlaylistItem();
                if (blockData == null)
                {
                    Stop();
                    break;
                }

                // A block switch or a new global loop is started here, so the next block receives
                // the leftover time of this same frame.
                if (forceStart)
                {
                    blockData.Block.Play(blockData.Settings, _speed, _currReverse);
                    forceStart = false;
                }

                // A change in the block's logical frame means a frame step, which moves the
                // playlist-wide counter one step in the current direction.
                var prevLogicalFrame = blockData.Block.CurrentLogicalFrame;
                time = blockData.Block.UpdateFrame(time);
                if (prevLogicalFrame != blockData.Block.CurrentLogicalFrame)
                {
                    if (_currReverse)
                    {
                        _currFrame--;
                    }
                    else
                    {
                        _currFrame++;
                    }
                    changed = true;
                }

                // When a block ends, playback moves to the neighbouring block in the playlist
                // direction, and that move counts as one frame step. Past either end of the
                // playlist, the playlist loop is finished.
                if (!blockData.Block.IsPlaying)
                {
                    if (_currReverse)
                    {
                        if (_currBlock > 0)
                        {
                            _currFrame--;
                            changed = true;

                            _currBlock--;
                            forceStart = true;
                        }
                        else
                        {
                            isFinished = true;
                        }
                    }
                    else
                    {
                        if (_currBlock + 1 < _playlistItems.Count)
                        {
                            _currFrame++;
                            changed = true;

                            _currBlock++;
                            forceStart = true;
                        }
                        else
                        {
                            isFinished = true;
                        }
                    }
                }

                if (isFinished)
                {
                    // Loops below 1 repeat forever. Example with _loops 2: after the first pass,
                    // _currLoop goes from 0 to 1 and the playlist replays; after the second pass
                    // it stops.
                    if (_loops < 1 || _currLoop + 1 < _loops) 
                    {
                        ++_currLoop;

                        if (_pingPong)
                        {
                            _currReverse = !_currReverse;
                        }
                        _currFrame = _currReverse ? _allFrames - 1 : 0;
                        _currBlock = _currReverse ? _playlistItems.Count - 1 : 0;
                        forceStart = true;
                    }
                    else
                    {
                        // Shows the last frame reached before stopping, so ShowStoped keeps it
                        // visible.
                        if (changed && _showStoped)
                        {
                            OnNextFrame();
                        }
                        Stop();
                        if (OnComplete != null)
                        {
                            OnComplete();
                        }
                        
                        // Returning here keeps the trailing OnNextFrame from running after Stop.
                        return;
                    }
                }                
            }
            // The sprite is updated once per Update, for the last frame reached.
            if (changed)
            {
                OnNextFrame();
            }
        }


        public override void OrderedInit()
        {
            base.OrderedInit();
            _spriteRenderer = GetComponent<SpriteRenderer>();
            // If a LayoutPosition component exists, the position already set becomes the base;
            // otherwise the serialized basePosition is used. The renderer is fetched before this
            // because Load may call OnNextFrame.
            BasePosition = GetComponent<LayoutPosition>() != null ? Position : basePosition;
            Load();
        }


        public override SceneItemType Type { get { return SceneItemType.Animation; } }
        public override Vector2 Size { get { return new Vector2(_size.x * Scale.x, _size.y * Scale.y); } }

        private AnimationPlaylistItem GetCurrentPlaylistItem()
        {
            return _playlistItems == null || _currBlock >= _playlistItems.Count ?
                null : _playlistItems[_currBlock];
        }

        private void Load()
        {
            _allFrames = 0;

            if (blocks != null)
            {
                // Seeded with float.MinValue so that the first frame's far corner replaces it in
                // GetSize.
                _allframesSize = new Vector2(float.MinValue, float.MinValue);
                _size = Utils.vector2Zero;

                var blocksDict = new Dictionary<string, AnimationBlock>(blocks.Count);
                foreach (var animationBlock in blocks)
                {
                    animationBlock.Load(this);
                    animationBlock.GetSize(ref _allframesSize);
                    // Block names must be unique; Dictionary.Add throws on a duplicate.
                    blocksDict.Add(animationBlock.Name, animationBlock);
                }

                // The playlist follows the order of the settings; a setting that names no known
                // block is logged and skipped.
                _playlistItems = new List<AnimationPlaylistItem>(animationBlockSettings.Count);
                for (var i = 0; i < animationBlockSettings.Count; i++)
                {
                    var animaitonBlockSetting = animationBlockSettings[i];
                    AnimationBlock animationBlock;
                    if (!blocksDict.TryGetValue(animaitonBlockSetting.Name, out animationBlock))
                    {
                        Debug.LogErrorFormat("Can't find block by name \"{0}\"", animaitonBlockSetting.Name);
                        continue;
                    }

                    _playlistItems.Add(new AnimationPlaylistItem(animaitonBlockSetting, animationBlock));
                    _allFrames += animationBlock.GetLogicalFramesCount(animaitonBlockSetting);
                }

                ResetVariables();
            }
          
            
            // Primes the first block. Playback starts only when AutoStart is set, and a frame is
            // shown if playing or if ShowStoped is set.
            var blockData = GetCurrentPlaylistItem();
            if (blockData != null)
            {
                blockData.Block.Play(blockData.Settings, _speed, _currReverse);
                _play = _autoStart;
                _pause = false;

                if (_play || _showStoped)
                {
                    OnNextFrame();
                }
            }
        }

        protected void OnEnable()
        {
            if (_autoStart)
            {
                // Play restarts from the beginning each time the component is enabled.
                Play();
            }
        }

        protected void OnDestroy()
        {
            if (blocks != null)
            {
                foreach (var animationBlock in blocks)
                {
                    // Releases each block's resource group owned by this item before clearing the
                    // list.
                    animationBlock.UnLoad(this);
                }
                blocks.Clear();
            }

            // If MaterialExtension was never used, reading it here creates it, and it is then
            // destroyed.
            MaterialExtension.Destroy();
        }

        private void OnNextFrame()
        {
            var blockData = GetCurrentPlaylistItem();
            // Needs a current playlist item whose block has a frame; the callers only get here
            // after a block was found.
            var frame = blockData.Block.Frame;

            // The sprite is reassigned only when it differs.
            if (_spriteRenderer.sprite != frame.Sprite)
                _spriteRenderer.sprite = frame.Sprite;

            MaterialExtension.Apply(frame.Material);
            
            // The frame offset is scaled with the item and then added to the unscaled base.
            // Example: offset (1,2), scale (2,2) and base (5,0) give (7,4).
            Position = new Vector2(frame.Position.x * Scale.x, frame.Position.y * Scale.y) + BasePosition;
            _size = new Vector2(frame.Size.x * Scale.x, frame.Size.y * Scale.y);
        }

        
        private void ResetVariables()
        {
            if (_playlistItems != null && _playlistItems.Count > 0)
            {
                _currReverse = _reverse;
                // Reverse play starts at the last block and at the last playlist-wide frame index.
                _currBlock = _currReverse ? _playlistItems.Count - 1 : 0;
                _currFrame = _currReverse ? _allFrames - 1 : 0;
                _currLoop = 0;
            }
            else
            {
                Debug.LogWarningFormat("[{0}] Block sequence not found.", Name);
            }
        }


        #region ILoadingQueueBuilder

        public IEnumerable<ResourceLoadTask> GetResourcesForLoading()
        {
            // Yields one animation load task per serialized block, keyed by its resource group.
            foreach (var animationBlock in blocks)
            {
                yield return new ResourceLoadTask(ResourceType.Anim, animationBlock.ResourceKey, this);
            }
        }

        #endregion

        #region Handlers
        public void Register(IAnimationHandler handler)
        {
            // Completion events from the handler are routed to OnCompleteAnimation.
            handler.RegisterEx(this, OnCompleteAnimation);
        }

        void OnCompleteAnimation(int id, bool forced)
        {
            if (OnAnimationComplete != null)
            {
                // Forwards id and forced as boxed objects.
                OnAnimationComplete(id, forced);
            }
        }

        protected IMaterialExtension MaterialExtension
        {
            get
            {
                // Built on first use. Each Ref pairs a getter with a setter for the renderer's
                // shared material or one of the serialized material fields.
                if (_materialExtension == null)
                {
                    var sharedMaterialGetter = new Ref<Material>(() => _spriteRenderer.sharedMaterial, x => _spriteRenderer.sharedMaterial = x);
                    var highlightIntensityGetter = new Ref<float>(() => _highlightIntensity, x => _highlightIntensity = x);
                    var blendModeGetter = new Ref<GartevikBlendMode>(() => _blendMode, x => _blendMode = x);
                    var effectGrayscaleGetter = new Ref<bool>(() => _effectGrayscale, x => _effectGrayscale = x);

                    _materialExtension = new MaterialExtension(sharedMaterialGetter, highlightIntensityGetter, blendModeGetter, effectGrayscaleGetter);
                }

                return _materialExtension;
            }

        }


        #endregion
    }
}
