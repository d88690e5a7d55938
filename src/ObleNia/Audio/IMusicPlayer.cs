/*
 * Music player whose stop, pause and state queries take no track name, unlike the ambient
 * player's, plus mute controls.
 */
namespace ObleNia.Audio
{
    public interface IMusicPlayer : IAudioPlayer
    {
        void Stop(bool useFade = false);

        void Pause(bool yesNo, bool useFade = false);

        bool IsPlaying();

        bool IsLooped();

        void SetMute(bool useFade, float factor);

        void RestoreMuted(bool useFade);
    }
}
