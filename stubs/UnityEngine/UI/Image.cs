// Stand-in for the Unity engine: Image, a Graphic that holds a sprite, a fill amount and an aspect flag.
namespace UnityEngine.UI
{
    public class Image : Graphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;
        [SerializeField] bool m_PreserveAspect;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set
            {
                if (m_Sprite == value)
                    return;
                m_Sprite = value;
                SetVerticesDirty();
                SetMaterialDirty();
            }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set
            {
                value = Mathf.Clamp01(value);
                if (m_FillAmount == value)
                    return;
                m_FillAmount = value;
                SetVerticesDirty();
            }
        }

        public bool preserveAspect
        {
            get { return m_PreserveAspect; }
            set
            {
                if (m_PreserveAspect == value)
                    return;
                m_PreserveAspect = value;
                SetVerticesDirty();
            }
        }

        // Sizes the rect to the sprite in canvas units: the sprite's pixels over its pixels per unit,
        // times the canvas's reference pixels per unit.
        public override void SetNativeSize()
        {
            if (m_Sprite == null || rectTransform == null)
                return;
            var c = canvas;
            float scale = (c != null ? c.referencePixelsPerUnit : 100f) / m_Sprite.pixelsPerUnit;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(m_Sprite.rect.width * scale, m_Sprite.rect.height * scale);
        }
    }
}
