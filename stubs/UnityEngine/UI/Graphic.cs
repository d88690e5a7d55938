// Stand-in for the Unity engine: Graphic, the base of the UI components that would be drawn.
// It holds colour, material and raycast flag; nothing is drawn, so a mesh is built only when a
// subclass asks for one and is then dropped.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public enum CanvasUpdate
    {
        Prelayout = 0,
        Layout = 1,
        PostLayout = 2,
        PreRender = 3,
        LatePreRender = 4
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        static Material s_DefaultUI;

        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;

        [System.NonSerialized] protected UnityAction m_OnDirtyVertsCallback;

        CanvasRenderer m_CanvasRenderer;

        public virtual Color color
        {
            get { return m_Color; }
            set
            {
                if (m_Color.Equals(value))
                    return;
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public virtual Material defaultMaterial
        {
            get { return s_DefaultUI ?? (s_DefaultUI = new Material(Shader.Find("UI/Default"))); }
        }

        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set
            {
                if (m_Material == value)
                    return;
                m_Material = value;
                SetMaterialDirty();
            }
        }

        public virtual Texture mainTexture
        {
            get { return Texture2D.whiteTexture; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRenderer == null)
                {
                    m_CanvasRenderer = GetComponent<CanvasRenderer>();
                    if (m_CanvasRenderer == null)
                        m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                }
                return m_CanvasRenderer;
            }
        }

        // The nearest Canvas up the hierarchy, or null.
        internal Canvas canvas
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var found = t.GetComponent<Canvas>();
                    if (found != null)
                        return found;
                }
                return null;
            }
        }

        /// <summary>
        /// Unity also queues the graphic for a rebuild in its canvas update registry; here only the
        /// callback runs, so Rebuild happens only when called directly.
        /// </summary>
        public virtual void SetVerticesDirty()
        {
            if (!IsActive())
                return;
            if (m_OnDirtyVertsCallback != null)
                m_OnDirtyVertsCallback();
        }

        /// <summary>
        /// Empty here; Unity queues the graphic for a material rebuild.
        /// </summary>
        public virtual void SetMaterialDirty()
        {
        }

        public virtual void Rebuild(CanvasUpdate update)
        {
            if (update != CanvasUpdate.PreRender)
                return;
            UpdateGeometry();
            UpdateMaterial();
        }

        protected virtual void UpdateGeometry()
        {
            if (rectTransform != null)
                OnPopulateMesh(new VertexHelper());
        }

        // Nothing is drawn, so there is no renderer to hand the material to.
        protected virtual void UpdateMaterial()
        {
        }

        /// <summary>
        /// Only clears here; Unity's base adds a quad of the pixel-adjusted rect in the graphic's
        /// color.
        /// </summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }

        public virtual void SetNativeSize()
        {
        }

        public Rect GetPixelAdjustedRect()
        {
            return rectTransform != null ? rectTransform.rect : new Rect();
        }

        /// <summary>
        /// Unchanged here; Unity snaps the point to whole pixels when the canvas is pixel perfect.
        /// </summary>
        public Vector2 PixelAdjustPoint(Vector2 point)
        {
            return point;
        }

        // Nothing is drawn, so the fade ends at once.
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            var c = canvasRenderer.GetColor();
            c.a = alpha;
            canvasRenderer.SetColor(c);
        }
    }
}
