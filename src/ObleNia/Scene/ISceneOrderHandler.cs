/*
 * Controls sorting layer and order in layer, with a default reset and a sorting order provider
 * hook.
 */
namespace ObleNia.Scene
{
    public interface ISceneOrderHandler
    {
        Layer SortingLayer { get; set; }
        int OrderInLayer { get; set; }

        void SetDefaultOrderInLayer();
        void SetProviderInstance(SortingOrderProvider obj);
    }
}
