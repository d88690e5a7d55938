// Stand-in for the Unity engine: AudioMixer and AudioMixerGroup as placeholders. No sound is
// mixed; the mixer holds its float parameters and hands out a group for each name asked for.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }

    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_Parameters = new Dictionary<string, float>();
        readonly Dictionary<string, AudioMixerGroup> m_Groups = new Dictionary<string, AudioMixerGroup>();

        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            AudioMixerGroup group;
            if (!m_Groups.TryGetValue(subPath, out group))
            {
                group = new AudioMixerGroup { name = subPath };
                m_Groups[subPath] = group;
            }
            return new[] { group };
        }

        public bool SetFloat(string name, float value)
        {
            m_Parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return m_Parameters.TryGetValue(name, out value);
        }
    }
}
