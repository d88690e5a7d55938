/*
 * Keeps a scene sound playing while it is active and stops it shortly after it is deactivated.
 * Update must be called every frame; Start and Stop only set a flag that Update acts on.
 */
using Game.Scene;
using ObleNia.Audio;

namespace MiniGames
{
    public class SoundStopper
    {
        protected GameLocation scene;
        protected float timer;
        protected string soundName;
        protected ITrack track;
        protected bool active;

        public SoundStopper(GameLocation scene, string soundName)
        {
            this.scene = scene;
            this.soundName = soundName;
            this.timer = 0;
            this.active = false;
        }

        public void Start()
        {
            active = true;
        }

        public void Stop()
        {
            active = false;
        }

        public void Update(float deltaTime, float volume = 1f)
        {
            // The track is looked up lazily on the first Update with a non-null scene, then
            // reused.
            if (track == null)
            {
                if (scene == null) return;
                track = scene.GetSound(soundName);
            }
            if (active)
            {
                if (!track.IsPlaying)
                {
                    track.Play(volume, true);
                }
                // While active, each Update resets a 0.05-second grace period, so a Stop followed
                // by a quick Start keeps the sound playing without restarting it.
                timer = 0.05f;
            }
            else if (timer > 0)
            {
                timer -= deltaTime;
                if (timer <= 0)
                {
                    track.Stop();
                }
            }
        }

        public void StopImmediately()
        {
            Stop();
            // A deltaTime of 1 is larger than the 0.05-second grace period, so a pending timer
            // runs out and the track stops during this call.
            Update(1f, 1f);
        }
    }
}
