/*
 * Lazily builds one shared set of four mixer-group handles from the AudioMixer asset loaded out of
 * Resources. Each handle pairs a group with the exposed volume parameter that controls it. The
 * players read Music.Group and Sounds.Group from it in their Awake to route their audio sources.
 * If the mixer asset or a group is missing, an error is logged and the handle still works with a
 * null Group, reading volume 0 and ignoring writes.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace ObleNia.Audio
{
    public class AudioGroupManager : IAudioGroupManager
    {
        #region private fields

        private static IAudioGroupManager _instance;

        #endregion

        #region construction

        private AudioGroupManager()
        {
            var mixer = Resources.Load<AudioMixer>("AudioMixer");
            Master = new GartevikAudioGroup("Master", "MasterVol", mixer);
            Music = new GartevikAudioGroup("Music", "MusicVol", mixer);
            Sounds = new GartevikAudioGroup("Sounds", "SoundsVol", mixer);
            Ambients = new GartevikAudioGroup("Ambients", "AmbientsVol", mixer);
        }

        #endregion

        #region static members

        public static IAudioGroupManager Instance
        {
            get
            {
                // Created on first access and kept in a private static field that nothing in this
                // class ever clears, so every caller shares the same group handles.
                return _instance ?? (_instance = new AudioGroupManager());
            }
        }

        #endregion

        #region public members

        public IGartevikAudioGroup Master { get; private set; }
        public IGartevikAudioGroup Music { get; private set; }
        public IGartevikAudioGroup Sounds { get; private set; }
        public IGartevikAudioGroup Ambients { get; private set; }

        #endregion

        #region internal structures

        private class GartevikAudioGroup : IGartevikAudioGroup
        {
            #region private fields

            private readonly AudioMixer _mixer;
            private readonly string _volumeParamName;

            #endregion

            #region construction

            public GartevikAudioGroup(string groupName, string volumeParamName, AudioMixer mixer)
            {
                _mixer = mixer;
                _volumeParamName = volumeParamName;
                // Uses the first group whose path matches groupName; Unity's implicit bool check
                // on the mixer keeps a failed Resources.Load from reaching FindMatchingGroups.
                Group = _mixer ? _mixer.FindMatchingGroups(groupName).First() : null;
                if (!Group)
                {
                    Debug.LogErrorFormat("Can't found audio group named \"{0}\".", groupName);
                }
            }

            #endregion

            #region IGartevikAudioGroup

            public AudioMixerGroup Group { get; private set; }

            public float Volume
            {
                get
                {
                    float volume;
                    // GetFloat returns false when the parameter is not exposed on the mixer, in
                    // which case the getter reports 0.
                    return _mixer && _mixer.GetFloat(_volumeParamName, out volume) ? Utils.DbToLinear(volume) : 0f;
                }
                set
                {
                    if (_mixer)
                    {
                        // Converts back with LinearToDb, so reads and writes of Volume use the
                        // same scale.
                        _mixer.SetFloat(_volumeParamName, Utils.LinearToDb(value));
                    }
                }
            }

            #endregion
        }

        #endregion
    }
}
