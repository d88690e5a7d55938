/*
 * Initialization stages in order, from SceneBase at 0 to SceneItems last.
 */
namespace ObleNia.Scene
{
    public enum InitOrderList
    {
        SceneBase = 0,
        ResourceLoader,
        LayoutPositionSetter,
        SceneCommonComponents,
        SceneItems
    }
}
