/*
 * Returns subtitle text for a given float time.
 */
namespace ObleNia.Video
{
    public interface ISubtitles
    {
        string GetText(float time);
    }
}
