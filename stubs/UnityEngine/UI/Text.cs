// Stand-in for the Unity engine: Text, a Graphic that holds a string, a font, a size and an
// alignment. Sizes for layout come from the engine stand-in's TextGenerator.
namespace UnityEngine.UI
{
    public class Text : Graphic
    {
        [TextArea] [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize = 14;
        [SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] bool m_RichText = true;
        [SerializeField] bool m_BestFit;

        protected bool m_DisableFontTextureRebuiltCallback;

        TextGenerator m_TextCache;
        TextGenerator m_TextCacheForLayout;

        public TextGenerator cachedTextGenerator
        {
            get { return m_TextCache ?? (m_TextCache = new TextGenerator()); }
        }

        public TextGenerator cachedTextGeneratorForLayout
        {
            get { return m_TextCacheForLayout ?? (m_TextCacheForLayout = new TextGenerator()); }
        }

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                if (string.IsNullOrEmpty(value))
                    value = string.Empty;
                if (m_Text == value)
                    return;
                // Unity also marks the layout dirty when the text changes; this stub only marks
                // the vertices dirty.
                m_Text = value;
                SetVerticesDirty();
            }
        }

        public Font font
        {
            get { return m_Font; }
            set
            {
                if (m_Font == value)
                    return;
                m_Font = value;
                SetVerticesDirty();
            }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set
            {
                if (m_FontSize == value)
                    return;
                m_FontSize = value;
                SetVerticesDirty();
            }
        }

        public TextAnchor alignment
        {
            get { return m_Alignment; }
            set
            {
                if (m_Alignment == value)
                    return;
                m_Alignment = value;
                SetVerticesDirty();
            }
        }

        public bool supportRichText
        {
            get { return m_RichText; }
        }

        public bool resizeTextForBestFit
        {
            get { return m_BestFit; }
        }

        // Text is laid out in canvas pixels: the canvas's scale factor, or 1 outside a canvas.
        public float pixelsPerUnit
        {
            // Unlike Unity, whose pixelsPerUnit for a non-dynamic font is the font's own size
            // divided by fontSize, this stub always gives the canvas scale factor.
            get
            {
                var c = canvas;
                return c != null ? c.scaleFactor : 1f;
            }
        }

        public virtual float preferredWidth
        {
            get
            {
                var settings = GetGenerationSettings(Vector2.zero);
                settings.horizontalOverflow = HorizontalWrapMode.Overflow;
                settings.verticalOverflow = VerticalWrapMode.Overflow;
                settings.updateBounds = true;
                cachedTextGeneratorForLayout.Populate(m_Text, settings);
                return cachedTextGeneratorForLayout.rectExtents.width / pixelsPerUnit;
            }
        }

        public virtual float preferredHeight
        {
            get
            {
                var settings = GetGenerationSettings(new Vector2(GetPixelAdjustedRect().size.x, 0f));
                return cachedTextGeneratorForLayout.GetPreferredHeight(m_Text, settings) / pixelsPerUnit;
            }
        }

        public TextGenerationSettings GetGenerationSettings(Vector2 extents)
        {
            var settings = new TextGenerationSettings();
            settings.generationExtents = extents;
            settings.font = m_Font;
            settings.fontSize = m_FontSize;
            settings.scaleFactor = pixelsPerUnit;
            // Line spacing is fixed at 1 here, and best fit, colour and font style are never
            // passed on, unlike Unity, which takes them from the component's settings.
            settings.lineSpacing = 1f;
            settings.richText = m_RichText;
            settings.textAnchor = m_Alignment;
            settings.horizontalOverflow = HorizontalWrapMode.Wrap;
            settings.verticalOverflow = VerticalWrapMode.Truncate;
            if (rectTransform != null)
                settings.pivot = rectTransform.pivot;
            return settings;
        }

        public static Vector2 GetTextAnchorPivot(TextAnchor anchor)
        {
            switch (anchor)
            {
                case TextAnchor.LowerLeft: return new Vector2(0f, 0f);
                case TextAnchor.LowerCenter: return new Vector2(0.5f, 0f);
                case TextAnchor.LowerRight: return new Vector2(1f, 0f);
                case TextAnchor.MiddleLeft: return new Vector2(0f, 0.5f);
                case TextAnchor.MiddleCenter: return new Vector2(0.5f, 0.5f);
                case TextAnchor.MiddleRight: return new Vector2(1f, 0.5f);
                case TextAnchor.UpperLeft: return new Vector2(0f, 1f);
                case TextAnchor.UpperCenter: return new Vector2(0.5f, 1f);
                case TextAnchor.UpperRight: return new Vector2(1f, 1f);
                default: return Vector2.zero;
            }
        }
    }
}
