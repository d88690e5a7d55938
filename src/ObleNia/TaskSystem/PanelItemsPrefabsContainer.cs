/*
 * Prefab container specialised to panel item prefabs, with no members of its own.
 */
using ObleNia.Tools;

namespace ObleNia.TaskSystem
{
    public class PanelItemsPrefabsContainer : PrefabsContainerTemplate<PanelItemAbstract>
    {}
}
