/*
 * Sound player that stops sounds by name and hands out individual tracks as ITrack.
 */
namespace ObleNia.Audio
{
    public interface ISoundPlayer : IAudioPlayer
    {
        void Stop(string soundName, bool useFade);

        ITrack GetTrack(string trackName);
    }
}
