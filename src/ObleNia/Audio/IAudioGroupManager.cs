/*
 * Exposes four mixer groups (master, music, sounds and ambients), each with its own volume.
 */
namespace ObleNia.Audio
{
    public interface IAudioGroupManager
    {

        IGartevikAudioGroup Master { get; }

        IGartevikAudioGroup Music { get; }

        IGartevikAudioGroup Sounds { get; }

        IGartevikAudioGroup Ambients { get; }

    }
}
