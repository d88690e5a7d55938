/*
 * Two vertex detection modes for textures, Integrated and Separated.
 */
namespace PolygonTools.TextureTools
{
    public enum VerticesDetectionType
    {
        Integrated,
        Separated
    }
}
