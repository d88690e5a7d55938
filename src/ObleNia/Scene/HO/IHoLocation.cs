/*
 * Answers whether an item id is among the objects to find.
 */
namespace ObleNia.Scene.HO
{
    public interface IHoLocation
    {
        bool IsObjectToFind(int itemId);
    }
}
