/*
 * Options window that loads the stored volumes and the left-hand flag into its controls. Each
 * volume change is applied live to the matching audio group, and all four values are saved once
 * when the window is destroyed. The sound and ambient sliders also play a test sample when a drag
 * ends.
 */
using Game.UI;
using ObleNia.Audio;
using ObleNia.UI;
using ObleNia.Windows;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Windows
{
    public class WinOptions : WinBase
    {
        #region Fields
        [SerializeField] protected OptionSlider musicVolume;
        [SerializeField] protected OptionSlider soundVolume;
        [SerializeField] protected OptionSlider ambientsVolume;

        [SerializeField] protected Toggle toggleLeftHand;

        [SerializeField] protected GartevikText appVersion;
        #endregion

        protected override void Initialize(params object[] args)
        {
            base.Initialize();
            // The label text serves as a format string, with the player id in upper case as {0}
            // and the application version as {1}.
            appVersion.text = string.Format(appVersion.text, Player.Id.ToUpperInvariant(), Application.version);

            IGameOptions options = GameOptions.Instance;
            musicVolume.Value = options.MusicVolume;
            soundVolume.Value = options.SoundVolume;
            ambientsVolume.Value = options.AmbientsVolume;
            toggleLeftHand.isOn = options.LeftHand;

            // The handlers are assigned after the stored values are loaded into the controls.
            musicVolume.OnChangeValue = OnChangeMusicVolume;
            soundVolume.OnChangeValue = OnChangeSoundVolume;
            soundVolume.OnEndChangingValue = (x)=> 
            {
                SoundPlayer.Instance.Play("common:test_volume");
            };
            ambientsVolume.OnChangeValue = OnChangeAmbientsVolume;
            ambientsVolume.OnEndChangingValue = (x) =>
            {
                AmbientPlayer.Instance.Play("common:test_volume");
            };

            toggleLeftHand.onValueChanged.AddListener(OnChangeLeftHandToggle);
        }
  
        protected override void OnDestroy()
        {
            // Values are saved only here, not on each change.
            UpdateOptions();
            base.OnDestroy();
        }


        void UpdateOptions()
        {
            GameOptions.Instance.Save(musicVolume.Value, soundVolume.Value, ambientsVolume.Value, toggleLeftHand.isOn);
        }
        
        #region Callbacks
        void OnChangeMusicVolume(float volume)
        {
            AudioGroupManager.Instance.Music.Volume = volume;
        }

        void OnChangeSoundVolume(float volume)
        {
            AudioGroupManager.Instance.Sounds.Volume = volume;
        }

        void OnChangeAmbientsVolume(float volume)
        {
            AudioGroupManager.Instance.Ambients.Volume = volume;
        }

        /// <summary>
        /// The toggle's value is read only when the options are saved.
        /// </summary>
        void OnChangeLeftHandToggle(bool flag)
        {
        }
        #endregion
    }
}
