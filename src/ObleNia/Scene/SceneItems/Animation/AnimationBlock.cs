/*
 * A serializable, named group of sprite frames that plays itself frame by frame for its owning
 * scene animation. Load fetches the block's resource group and builds one frame per frame name,
 * using that name's layout position and loaded sprite. Play then sets the direction, loop and
 * timer state from the given settings. UpdateFrame moves that state forward by elapsed time and
 * returns any leftover time, so the caller can pass it on. Play and UpdateFrame only act once Load
 * has built frames, and Frame, CurrentLogicalFrame and GetSize all read the list Load builds.
 */
using System;
using System.Collections.Generic;
using ObleNia.ResourceSystem;
using UnityEngine;


namespace ObleNia.Scene.SceneItems.Animation
{
    [Serializable]
    public class AnimationBlock : IAnimationBlock
    {
        [SerializeField] protected string name;
        [SerializeField] protected string resGroupName;
        /// <summary>
        /// Frame keys in play order; each key is looked up in both the resource's layout data and
        /// its loaded sprites.
        /// </summary>
        [SerializeField] protected List<string> namesOfFrames;

        /// <summary>
        /// Built by Load. A frame with no layout or no sprite is left out, so this list can be
        /// shorter than namesOfFrames.
        /// </summary>
        private List<AnimationFrame> _frames;
        private IAnimationBlockSettings _settings;
        private float _globalSpeed;
        private bool _globalReverse;
        private bool _playing;
        private bool _currReverse;
        private int _currFrame;
        /// <summary>
        /// The timer counts up from 0 to _currFrameDelay when going forward, and down from
        /// _currFrameDelay to 0 in reverse.
        /// </summary>
        private float _currFrameTimer;
        private float _currFrameDelay;
        /// <summary>
        /// Index of the current loop. It runs from 0 to Loops-1 going forward, and counts down from
        /// Loops-1 under global reverse.
        /// </summary>
        private int _currLoop;

        #region IAnimationBlock

        public string Name { get { return name; } }
        public string ResourceKey { get { return resGroupName; } }


        public void Load(ISceneItemAnimation parent)
        {
            // With no frame names nothing is built and _frames stays null, so Play will not start.
            if(namesOfFrames == null)
            {
                Debug.LogErrorFormat("Can't get names of frames");
                return;
            }

            var manager = ResManagerProvider.Get<IGraphAnimResource>();
            // Loads the group on demand, registered with parent as its owner; UnLoad releases it
            // with the same owner.
            if (!manager.HasResource(resGroupName, parent))
            {
                manager.LoadResource(resGroupName, parent);
            }

            var animRes = manager.GetResource(resGroupName);

            // If the resource is still unavailable, no frames are built here.
            if (animRes == null)
            {
                return;
            }

            _frames = new List<AnimationFrame>(namesOfFrames.Count);

            for (var i = 0; i < namesOfFrames.Count; i++)
            {
                var frame = namesOfFrames[i];
                SceneData.LayoutData layoutData;
                // TryGetValue leaves layoutData null when the key is missing, and the check below
                // catches that.
                animRes.LayoutData.TryGetValue(frame, out layoutData);
                if (layoutData == null)
                {
                    Debug.LogErrorFormat("Can't find {0} layout data", frame);
                    continue;
                }

                var loadedSprite = animRes.GetLoadedSprite(frame);
                if (loadedSprite == null)
                {
                    Debug.LogErrorFormat("Can't find {0} sprite data", frame);
                    continue;
                }

                // Only the layout position is used; the frame's size comes from its sprite.
                var animationFrame = new AnimationFrame(layoutData.position, 
                    loadedSprite.sprite, 
                    loadedSprite.spriteMaterial);

                _frames.Add(animationFrame);
            }
        }


        /// <summary>
        /// Releases the group for this parent; frames that were already built are not cleared.
        /// </summary>
        public void UnLoad(ISceneItemAnimation parent)
        {
            var manager = ResManagerProvider.Get<IGraphAnimResource>();
            manager.UnLoadResource(resGroupName, parent);    
        }


        public void Play(IAnimationBlockSettings settings, float globalSpeed, bool hasGlobalReverse)
        {
            _settings = settings;
            _globalSpeed = globalSpeed;
            _globalReverse = hasGlobalReverse;
            // Frame delay in seconds at speed 1; for example, 10 fps gives 0.1 s.
            _currFrameDelay = 1.0f / _settings.Fps;

            if (_frames != null && _frames.Count > 0)
            {
                _playing = true;

                // In a global reverse the block starts at its last loop. For ping-pong blocks odd
                // loops flip the block direction, so the direction alternates from loop to loop.
                _currLoop = _globalReverse ? _settings.Loops - 1 : 0;
                // Example: Loops 3, PingPong on, Reverse off, with global reverse. _currLoop is 2,
                // which is even, so blockReverse stays false. The XOR with global reverse makes
                // _currReverse true, so play starts on the last frame with a full timer.
                var blockReverse = (_settings.PingPong && _currLoop % 2 != 0) ? !_settings.Reverse : _settings.Reverse;
                _currReverse =  blockReverse ^ _globalReverse;
                _currFrame = _currReverse ? _frames.Count - 1 : 0;
                _currFrameTimer = _currReverse ? _currFrameDelay : 0;
            }
        }


        /// <summary>
        /// Обновление анимации.
        /// </summary>
        /// <param name="elapsedTime">Время обновления.</param>
        /// <returns>Возвращает not used time (неиспользованное время), если > 0 - анимация ждет обновления в последующих кадрах.</returns>
        public float UpdateFrame(float elapsedTime)
        {
            if (!_playing)
            {
                return elapsedTime;
            }

            // Real time is scaled by the global speed. Leftover time is divided by the same speed,
            // so the caller gets real seconds back.
            var animTime = elapsedTime * _globalSpeed;
            // At most one frame step happens per call; time past the frame boundary is returned
            // instead of spent here.
            var notUsedTime = 0.0f;
            var isFinished = false;

            if (_currReverse)
            {
                _currFrameTimer -= animTime;

                // Reaching exactly 0 leaves no leftover; going below 0 returns the overshoot.
                if (_currFrameTimer <= 0)
                {
                    if (_currFrameTimer < 0)
                    {
                        notUsedTime = Mathf.Abs(_currFrameTimer) / _globalSpeed;
                    }
                    if (_currFrame > 0)
                    {
                        --_currFrame;
                        _currFrameTimer = _currFrameDelay;
                    }
                    else
                    {
                        isFinished = true;
                    }
                }
            }
            else
            {
                _currFrameTimer += animTime;

                // Example: 10 fps (delay 0.1), speed 2, elapsed 0.08. The timer reaches 0.16, so
                // 0.06 / 2 = 0.03 s is returned and the next frame starts with the timer at 0.
                if (_currFrameTimer >= _currFrameDelay)
                {
                    if (_currFrameTimer > _currFrameDelay)
                    {
                        notUsedTime = (_currFrameTimer - _currFrameDelay) / _globalSpeed;
                    }
                    if (_currFrame + 1 < _frames.Count)
                    {
                        ++_currFrame;
                        _currFrameTimer = 0;
                    }
                    else
                    {
                        isFinished = true;
                    }
                }
            }

            if (isFinished)
            {
                // With Loops 0, neither the loop index nor _playing changes, so the block keeps
                // restarting its frames.
                if (_settings.Loops == 0)
                {
                    // бессмертная анимация
                }

                else
                if (_globalReverse)
                {
                    // Under global reverse, loops count down to 0 and the block stops after loop
                    // 0.
                    if (_currLoop > 0)
                    {
                        --_currLoop;
                    }
                    else
                    {
                        _playing = false;
                    }
                }
                else
                {
                    // Going forward, loops count up and the block stops after loop Loops-1.
                    if (_currLoop + 1 < _settings.Loops)
                    {
                        ++_currLoop;
                    }
                    else
                    {
                        _playing = false;
                    }
                }
            
                if (_playing)
                {
                    // Блоки могут пинговать независимо от общих циклов.
                    if (_settings.PingPong)
                    {
                        _currReverse = !_currReverse;
                    }
                    // A new loop restarts at the edge that matches the direction, which may have
                    // just flipped, and resets the timer the same way Play does.
                    _currFrame = _currReverse ? _frames.Count - 1 : 0;
                    _currFrameTimer = _currReverse ? _currFrameDelay : 0;
                }
            }
            
            // Stays 0 when no frame boundary was crossed during this call.
            return notUsedTime;
        }


        public bool IsPlaying { get { return _playing; } }

        /// <summary>
        /// Получить общее количество кадров в блоке, что относится к текущему циклу.
        /// </summary>
        /// <param name="settings">Настройки блока.</param>
        /// <returns>Возвращает количество кадров.</returns>
        public int GetLogicalFramesCount(IAnimationBlockSettings settings)
        {
            // Loops below 1, which include the endless setting 0, yield -1. Otherwise, for
            // example, 4 frames and 3 loops give 12.
            if (settings.Loops < 1)
            {
                return -1;
            }
            
            return _frames.Count * settings.Loops;
        }

        /// <summary>
        /// Получить текущий кадр относительно цикла.
        /// </summary>
        public int CurrentLogicalFrame
        {
            get
            {
                // Counts frames across the loops so far, mirroring the frame index in reverse, so
                // the value changes on every frame or loop step. Example: 4 frames, loop 1,
                // reverse, _currFrame 1 gives 4 + (4-1-1) = 6.
                var cycleFrame = _currLoop * _frames.Count;
                if (!_currReverse)
                {
                    cycleFrame += _currFrame;
                }
                else
                {
                    cycleFrame += _frames.Count - 1 - _currFrame;
                }
                return cycleFrame;
            }
        }


        public AnimationFrame Frame
        {
            get
            {
                // Returns null before Load has built frames, or when the index is past the end of
                // the list.
                return _frames == null || _currFrame >= _frames.Count ? null : _frames[_currFrame];
            }
        }

        public void GetSize(ref Vector2 size)
        {
            // size only grows, never shrinks. It ends as the largest far corner (position plus
            // size) of any frame, starting from the caller's seed value.
            if (_frames == null || _frames.Count==0)
                return;

            foreach (var frame in _frames)
            {
                size.x = Mathf.Max(size.x, frame.Position.x + frame.Size.x);
                size.y = Mathf.Max(size.y, frame.Position.y + frame.Size.y);
            }
        }

        public void ToggleReverse()
        {
            // Flips the direction in place without moving the frame or the timer; the timer then
            // runs the other way from its current value.
            _currReverse = !_currReverse;
        }
        #endregion
    }
}
