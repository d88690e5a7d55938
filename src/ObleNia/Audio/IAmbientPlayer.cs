/*
 * Adds stop, pause and playing or looping queries, each addressed by ambient name, to the base
 * audio player.
 */
namespace ObleNia.Audio
{
    public interface IAmbientPlayer : IAudioPlayer
    {
        void Stop(string ambientName, bool useFade = false);

        void Pause(string ambientName, bool yesNo, bool useFade = false);

        bool IsPlaying(string ambientName);

        bool IsLooped(string ambientName);
    }
}
