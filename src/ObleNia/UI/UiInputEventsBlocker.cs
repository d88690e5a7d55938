using UnityEngine;

namespace ObleNia.UI
{
    /// <summary>
    /// Switches input to a UI panel on and off through the panel's CanvasGroup: while events are
    /// disabled the group takes no raycasts, so none of its controls gets a pointer event.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class UiInputEventsBlocker : MonoBehaviour, IInputEventsBlocker
    {
        private CanvasGroup _canvasGroup;

        private CanvasGroup CanvasGroup
        {
            get { return _canvasGroup != null ? _canvasGroup : (_canvasGroup = GetComponent<CanvasGroup>()); }
        }

        public bool EventsEnabled
        {
            get { return CanvasGroup.blocksRaycasts; }
            set { CanvasGroup.blocksRaycasts = value; }
        }
    }
}
