/*
 * Specializes the generic prefab container for WinBase; WindowsManager looks up window prefabs in
 * it by name.
 */
using ObleNia.Tools;

namespace ObleNia.Windows
{
    public class WindowsPrefabsContainer : PrefabsContainerTemplate<WinBase>
    {
    }
}
