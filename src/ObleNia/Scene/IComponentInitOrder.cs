/*
 * Component that is initialized through OrderedInit at a stage given by InitOrderList.
 */
namespace ObleNia.Scene
{
    public interface IComponentInitOrder
    {
        InitOrderList Order { get; }
        void OrderedInit();
    }
}
