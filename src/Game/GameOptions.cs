/*
 * Holds the player's audio volumes and left-hand setting as one scene component, saved as JSON
 * under a single PlayerPrefs key. Load fills the properties from the stored JSON or from defaults.
 * Save writes new values and updates the properties. Apply pushes the three volumes to the audio
 * groups. Until Load or Save runs, the properties hold zero and false, so Apply should come after
 * one of them.
 */
using ObleNia.Audio;
using UnityEngine;

namespace Game
{
    public class GameOptions : MonoBehaviour, IGameOptions
    {
        public static IGameOptions Instance { get; private set; }
        private const string OptionsPreferenceKey = "game_options";

        /// <summary>
        /// Serializable so JsonUtility can read and write its public fields, whose names are the
        /// JSON keys.
        /// </summary>
        [System.Serializable]
        private class OptionsInternal
        {
            public float musicVol;
            public float soundVol;
            public float ambientsVol;
            public bool leftHand;
        }

        private GameOptions()
        {
        }

        /// <summary>
        /// Builds a new object on each read, so callers can overwrite it without changing the
        /// defaults.
        /// </summary>
        private OptionsInternal DefaultOptions
        {
            get
            {
                OptionsInternal optionsInternal = new OptionsInternal();
                optionsInternal.musicVol = 0.25f;
                optionsInternal.soundVol = 0.5f;
                optionsInternal.ambientsVol = 0.5f;
                optionsInternal.leftHand = false;

                return optionsInternal;
            }
        }

        public float MusicVolume { get; private set; }

        public float SoundVolume { get; private set; }

        public float AmbientsVolume { get; private set; }

        public bool LeftHand { get; private set; }

        protected void Awake()
        {
            // A second instance logs an error and returns, and the first one stays registered.
            if (Instance != null)
            {
                Debug.LogErrorFormat("Allowed only one instance of game options.");
                return;
            }
            Instance = this;
        }

        public void Apply()
        {
            AudioGroupManager.Instance.Music.Volume = MusicVolume;
            AudioGroupManager.Instance.Sounds.Volume = SoundVolume;
            AudioGroupManager.Instance.Ambients.Volume = AmbientsVolume;
        }

        public void Load()
        {
            // An empty or missing value falls back to the defaults.
            string val = PlayerPrefs.GetString(OptionsPreferenceKey, null);
            if (string.IsNullOrEmpty(val))
            {
                MapToProperties(DefaultOptions);
            }
            else
            {
                OptionsInternal data = DefaultOptions;
                // Overwrites only the fields present in the JSON, so keys missing from the saved
                // data keep their default values.
                JsonUtility.FromJsonOverwrite(val, data);
                MapToProperties(data);
            }
        }

        public void Save(float musicVol, float soundVol, float ambientsVol, bool leftHand)
        {
            OptionsInternal data = new OptionsInternal()
            {
                musicVol = musicVol,
                soundVol = soundVol,
                ambientsVol = ambientsVol,
                leftHand = leftHand
            };

            string json = JsonUtility.ToJson(data);
            PlayerPrefs.SetString(OptionsPreferenceKey, json);

            // The properties change here, but the audio groups keep their old volumes until Apply
            // is called.
            MapToProperties(data);
        }

        private void MapToProperties(OptionsInternal data)
        {
            MusicVolume = data.musicVol;
            SoundVolume = data.soundVol;
            AmbientsVolume = data.ambientsVol;
            LeftHand = data.leftHand;
        }
    }
}
