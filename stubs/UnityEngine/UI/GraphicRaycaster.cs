// Stand-in for the Unity engine: GraphicRaycaster. Nothing is drawn, so it hits nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class GraphicRaycaster : UIBehaviour
    {
    }
}
