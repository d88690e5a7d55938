// Stand-in for the Unity engine: layout groups and the layout helpers. They hold their settings;
// nothing is laid out, as nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [System.Serializable]
    public class RectOffset
    {
        [SerializeField] int m_Left;
        [SerializeField] int m_Top;
        [SerializeField] int m_Bottom;

        public int left
        {
            get { return m_Left; }
        }

        public int top
        {
            get { return m_Top; }
        }

        public int bottom
        {
            get { return m_Bottom; }
        }
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class LayoutGroup : UIBehaviour
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();

        public RectOffset padding
        {
            get { return m_Padding; }
        }
    }

    public class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;

        public float spacing
        {
            get { return m_Spacing; }
        }
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }

    public static class LayoutUtility
    {
        // The preferred width of the text on the rect, or 0 when it holds none.
        public static float GetPreferredWidth(RectTransform rect)
        {
            var text = rect.GetComponent<Text>();
            return text != null ? text.preferredWidth : 0f;
        }
    }
}
