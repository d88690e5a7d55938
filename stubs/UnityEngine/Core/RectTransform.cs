// Stand-in for the Unity engine: RectTransform. Its rect follows the parent's rect, the anchors and
// sizeDelta; anchoredPosition is the pivot's offset from the anchors' reference point.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        internal Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        internal Vector2 m_SizeDelta = new Vector2(100f, 100f);
        internal Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        internal Vector2 m_AnchoredPosition;

        internal RectTransform()
        {
        }

        Rect ParentRect
        {
            get
            {
                var p = m_Parent as RectTransform;
                return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
            }
        }

        // The point, in the parent's space, from which anchoredPosition is measured.
        Vector2 AnchorReference
        {
            get
            {
                var pr = ParentRect;
                var anchor = m_AnchorMin + Vector2.Scale(m_AnchorMax - m_AnchorMin, m_Pivot);
                return pr.position + Vector2.Scale(pr.size, anchor);
            }
        }

        public Rect rect
        {
            get
            {
                var size = Vector2.Scale(ParentRect.size, m_AnchorMax - m_AnchorMin) + m_SizeDelta;
                return new Rect(-Vector2.Scale(m_Pivot, size), size);
            }
        }

        public Vector2 anchoredPosition
        {
            get { return m_AnchoredPosition; }
            set { m_AnchoredPosition = value; }
        }

        // The local position follows the anchored position, so a child moves with its parent's rect.
        internal override Vector3 LocalPositionCore
        {
            get
            {
                var p = m_AnchoredPosition + AnchorReference;
                return new Vector3(p.x, p.y, m_LocalPosition.z);
            }
            set
            {
                m_AnchoredPosition = (Vector2)value - AnchorReference;
                m_LocalPosition.z = value.z;
            }
        }

        public Vector2 anchorMin
        {
            get { return m_AnchorMin; }
            set { m_AnchorMin = value; }
        }

        public Vector2 anchorMax
        {
            get { return m_AnchorMax; }
            set { m_AnchorMax = value; }
        }

        public Vector2 pivot
        {
            get { return m_Pivot; }
            set { m_Pivot = value; }
        }

        public Vector2 sizeDelta
        {
            get { return m_SizeDelta; }
            set { m_SizeDelta = value; }
        }
    }
}
