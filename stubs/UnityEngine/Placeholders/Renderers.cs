// Stand-in for the Unity engine: renderers, particles, 2D colliders and sorting layers. Nothing is
// drawn or simulated; the components hold the values the game sets and reads.
using UnityEngine.Audio;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material m_Material;
        Material m_SharedMaterial;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get { return m_SharedMaterial; }
            set
            {
                m_SharedMaterial = value;
                m_Material = null;
            }
        }

        // The renderer's own copy of the shared material, made on first use.
        public Material material
        {
            get
            {
                if (m_Material == null && m_SharedMaterial != null)
                    m_SharedMaterial = m_Material = new Material(m_SharedMaterial) { name = m_SharedMaterial.name + " (Instance)" };
                return m_Material;
            }
            set { m_SharedMaterial = m_Material = value; }
        }

        public string sortingLayerName { get; set; } = "Default";

        public int sortingOrder { get; set; }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;

        public Vector2 size { get; set; }
    }

    public enum ParticleSystemRenderMode
    {
        Billboard = 0,
        Mesh = 4,
        None = 5
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public Mesh mesh { get; set; }

        public ParticleSystemRenderMode renderMode { get; set; }
    }

    // No particles are simulated: the system is alive while it plays.
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        bool m_Playing;
        bool m_Paused;
        internal bool m_Loop = true;

        public struct MainModule
        {
            readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system)
            {
                m_System = system;
            }

            /// <summary>
            /// Read-only here, and m_Loop changes only from code in the same assembly, whereas
            /// Unity's MainModule.loop can also be set by the game.
            /// </summary>
            public bool loop
            {
                get { return m_System.m_Loop; }
            }
        }

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public bool isPlaying
        {
            get { return m_Playing && !m_Paused; }
        }

        public void Play(bool withChildren)
        {
            m_Playing = true;
            m_Paused = false;
            if (withChildren)
                foreach (var child in ChildSystems())
                    child.Play(false);
        }

        public void Stop(bool withChildren)
        {
            m_Playing = false;
            m_Paused = false;
            if (withChildren)
                foreach (var child in ChildSystems())
                    child.Stop(false);
        }

        public void Pause(bool withChildren)
        {
            if (m_Playing)
                m_Paused = true;
            if (withChildren)
                foreach (var child in ChildSystems())
                    child.Pause(false);
        }

        public void Clear(bool withChildren)
        {
            if (withChildren)
                foreach (var child in ChildSystems())
                    child.Clear(false);
        }

        /// <summary>
        /// In Unity, a stopped system stays alive until its last particles die. Here a system is
        /// dead as soon as Stop is called, and a paused one still counts as alive.
        /// </summary>
        public bool IsAlive(bool withChildren)
        {
            if (m_Playing)
                return true;
            if (withChildren)
                foreach (var child in ChildSystems())
                    if (child.IsAlive(false))
                        return true;
            return false;
        }

        System.Collections.Generic.IEnumerable<ParticleSystem> ChildSystems()
        {
            foreach (var system in GetComponentsInChildren<ParticleSystem>(true))
                if (system != this)
                    yield return system;
        }
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
    }

    // The project's sorting layers, as its settings name them; ID 0 is Default.
    public struct SortingLayer
    {
        static readonly string[] s_Names = { "Default", "SceneMain", "SceneTop", "UI", "OverUI" };

        string m_Name;

        public string name
        {
            get { return m_Name; }
        }

        public static SortingLayer[] layers
        {
            get
            {
                var result = new SortingLayer[s_Names.Length];
                for (int i = 0; i < s_Names.Length; i++)
                    result[i].m_Name = s_Names[i];
                return result;
            }
        }

        /// <summary>
        /// Here an ID is the layer's position in s_Names. In Unity only Default has ID 0, and the
        /// other layers have unique IDs that are not their index.
        /// </summary>
        public static string IDToName(int id)
        {
            return id >= 0 && id < s_Names.Length ? s_Names[id] : null;
        }
    }

    public sealed class AudioClip : Object
    {
        internal float m_Length;

        AudioClip()
        {
        }

        internal static AudioClip FromData(string name, byte[] data)
        {
            var clip = new AudioClip { name = name };
            // A WAV file's length is its data size over its byte rate; other formats count as silent.
            if (data != null && data.Length >= 44 && data[0] == (byte)'R' && data[8] == (byte)'W')
            {
                // Reads the header's byte rate and assumes a 44-byte header. For example, 88244
                // bytes at a byte rate of 44100 give (88244 - 44) / 44100 = 2 seconds, whereas
                // Unity decodes the file itself.
                int byteRate = System.BitConverter.ToInt32(data, 28);
                if (byteRate > 0)
                    clip.m_Length = (data.Length - 44) / (float)byteRate;
            }
            return clip;
        }

        public float length
        {
            get { return m_Length; }
        }
    }

    // Plays nothing; it keeps time as if the clip played, so it stops when the clip would end.
    public sealed class AudioSource : Behaviour
    {
        bool m_Playing;
        bool m_Paused;
        float m_StartTime;
        float m_PausedAt;

        public AudioClip clip { get; set; }

        public bool loop { get; set; }

        public bool playOnAwake { get; set; } = true;

        public float volume { get; set; } = 1f;

        public float panStereo { get; set; }

        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        float Elapsed
        {
            get { return m_Paused ? m_PausedAt : Time.time - m_StartTime; }
        }

        public bool isPlaying
        {
            get
            {
                if (!m_Playing || m_Paused || clip == null)
                    return false;
                return Elapsed >= 0f && (loop || Elapsed < clip.length);
            }
        }

        public float time
        {
            get
            {
                if (!m_Playing || clip == null || clip.length <= 0f)
                    return 0f;
                float t = Mathf.Max(0f, Elapsed);
                return loop ? Mathf.Repeat(t, clip.length) : Mathf.Min(t, clip.length);
            }
            set
            {
                if (m_Paused)
                    m_PausedAt = value;
                else
                    m_StartTime = Time.time - value;
            }
        }

        internal override void OnHierarchyActivated()
        {
            if (playOnAwake && enabled && clip != null && !m_Playing)
                Play();
        }

        public void Play()
        {
            PlayDelayed(0f);
        }

        public void PlayDelayed(float delay)
        {
            m_Playing = true;
            m_Paused = false;
            m_StartTime = Time.time + delay;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
        }

        public void Pause()
        {
            if (!m_Playing || m_Paused)
                return;
            m_PausedAt = Elapsed;
            m_Paused = true;
        }

        public void UnPause()
        {
            if (!m_Paused)
                return;
            m_Paused = false;
            m_StartTime = Time.time - m_PausedAt;
        }
    }
}
