/*
 * Video resource that exposes its content as raw bytes.
 */
namespace ObleNia.ResourceSystem
{
    public interface IVideoResource : IResource
    {
        byte[] RawData { get; }
    }
}
