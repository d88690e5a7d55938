/*
 * Sorting layers numbered from Default at 0 upward, with Unknown at -1.
 */
namespace ObleNia.Scene
{
    public enum Layer
    {
        Unknown = -1,
        Default = 0,
        Main,
        Top,
        UI,
        OverUI
    }
}
