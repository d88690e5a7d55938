// Stand-in for the Unity engine: GraphicRaycaster, the component alone; it casts no rays.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class GraphicRaycaster : UIBehaviour
    {
    }
}
