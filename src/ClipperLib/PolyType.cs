/*
 * Marks whether a path is added as subject or as clip input.
 */
namespace ClipperLib
{
    public enum PolyType
    {
        ptSubject,
        ptClip
    };
}
