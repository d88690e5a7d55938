/*
 * Graphics resource formats; none is -1, below the real formats, which start at 0.
 */
namespace ObleNia.ResourceSystem
{
    public enum GraphResourcesFormats
    {
        none = -1,
        png = 0,
        dxt = 1,
        pvr = 2,
        etc = 3,
        jng = 4
    }
}
