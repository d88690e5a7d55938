/*
 * Tests that options saved through GameOptions go to PlayerPrefs and, after a restart, set the
 * volumes of AudioGroupManager. A saved entry with only some values keeps the defaults for the
 * rest.
 */
using System.IO;
using ObleNia.Audio;
using Xunit;

namespace Game.Tests
{
    public class OptionsTests
    {
        [Fact]
        public void OptionsSavedToPlayerPrefsAreAppliedToTheVolumesAfterARestart()
        {
            var dataPath = Boot.NewFolder();
            Isolated.Run(SaveOptions, dataPath);
            Isolated.Run(LoadSavedOptions, dataPath);
        }

        private static void SaveOptions(string dataPath)
        {
            Boot.Start(dataPath);
            // application.lua loads and applies the options at start: the defaults, on a new install.
            AssertVolumes(0.25f, 0.5f, 0.5f);
            // The arguments are music, sounds and ambients volume, then left hand, as
            // LoadSavedOptions reads them back.
            GameOptions.Instance.Save(0.8f, 0.3f, 0.6f, true);
        }

        private static void LoadSavedOptions(string dataPath)
        {
            Boot.Start(dataPath);
            AssertVolumes(0.8f, 0.3f, 0.6f);
            Assert.True(GameOptions.Instance.LeftHand);
        }

        [Fact]
        public void SavedOptionsMissingAValueKeepItsDefault()
        {
            var dataPath = Boot.NewFolder();
            // game_options is a JSON string nested inside PlayerPrefs.json and holds only
            // musicVol.
            File.WriteAllText(Path.Combine(dataPath, "PlayerPrefs.json"), "{\"game_options\":\"{\\\"musicVol\\\":0.9}\"}");
            Isolated.Run(LoadPartialOptions, dataPath);
        }

        private static void LoadPartialOptions(string dataPath)
        {
            Boot.Start(dataPath);
            AssertVolumes(0.9f, 0.5f, 0.5f);
            Assert.False(GameOptions.Instance.LeftHand);
        }

        private static void AssertVolumes(float music, float sounds, float ambients)
        {
            var audio = AudioGroupManager.Instance;
            // Volumes are floats, so they are compared to three decimal places.
            Assert.Equal(music, audio.Music.Volume, 3);
            Assert.Equal(sounds, audio.Sounds.Volume, 3);
            Assert.Equal(ambients, audio.Ambients.Volume, 3);
        }
    }
}
