/*
 * Hidden-object contract that combines scene item, group and difficulty parameters, and sort
 * ordering, and adds an inner item and a name.
 */
using ObleNia.Scene.SceneItems;

namespace ObleNia.Scene.HO
{
    public interface IHOParams
    {
        string GroupName { get; }
        int Difficulty { get; }
    }

    public interface IHiddenObject : ISceneItem, IHOParams, ISceneOrderHandler
    {
        ISceneItem SceneItem { get; }

        string HOItemName { get; }
        bool IsGroupItem { get; }
    }
}
