// Stand-in for the Unity engine: the EventSystem. RaycastAll only clears the list it is given, so
// it finds nothing; the current EventSystem is the last one that woke.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        GameObject m_CurrentSelected;

        public static EventSystem current { get; private set; }

        public int pixelDragThreshold { get; set; } = 10;

        protected override void Awake()
        {
            base.Awake();
            current = this;
        }

        protected override void OnDestroy()
        {
            if (current == this)
                current = null;
            base.OnDestroy();
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            m_CurrentSelected = selected;
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
        }
    }
}
