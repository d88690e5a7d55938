// Stand-in for the Unity engine: fonts and text layout. There are no glyphs: every character of a
// font of size S is S/2 wide and a line is 1.2*S high (rich-text tags are zero-width). Lines wrap
// at spaces when the settings ask for it, and are placed in the extents by the text anchor.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public enum HorizontalWrapMode
    {
        Wrap = 0,
        Overflow = 1
    }

    public enum VerticalWrapMode
    {
        Truncate = 0,
        Overflow = 1
    }

    public sealed class Font : Object
    {
        Font()
        {
        }

        internal static Font Create(string name)
        {
            return new Font { name = name };
        }

        /// <summary>
        /// Always true here, whereas in Unity a font imported with a fixed character set reports
        /// false.
        /// </summary>
        public bool dynamic
        {
            get { return true; }
        }

        public int fontSize
        {
            get { return 0; }
        }

        public Material material { get; set; }
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector2 uv0;
    }

    public struct UICharInfo
    {
        public Vector2 cursorPos;
        public float charWidth;
    }

    public struct UILineInfo
    {
        public int startCharIdx;
        public int height;
        public float topY;
    }

    public struct TextGenerationSettings
    {
        public Font font;
        public int fontSize;
        public float scaleFactor;
        public float lineSpacing;
        public bool richText;
        public TextAnchor textAnchor;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
        public bool updateBounds;
        public Vector2 generationExtents;
        public Vector2 pivot;
    }

    public sealed class TextGenerator
    {
        static readonly Regex s_Tags = new Regex("</?(b|i|color|size|material|quad)(=[^>]*)?>", RegexOptions.IgnoreCase);

        readonly List<UICharInfo> m_Characters = new List<UICharInfo>();
        readonly List<UILineInfo> m_Lines = new List<UILineInfo>();
        readonly List<UIVertex> m_Verts = new List<UIVertex>();
        Rect m_Extents;

        public IList<UICharInfo> characters
        {
            get { return m_Characters; }
        }

        public IList<UILineInfo> lines
        {
            get { return m_Lines; }
        }

        public IList<UIVertex> verts
        {
            get { return m_Verts; }
        }

        public int characterCount
        {
            get { return m_Characters.Count; }
        }

        public Rect rectExtents
        {
            get { return m_Extents; }
        }

        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            settings.verticalOverflow = VerticalWrapMode.Overflow;
            settings.updateBounds = true;
            Populate(str, settings);
            return m_Extents.height;
        }

        /// <summary>
        /// Lays out every line whatever verticalOverflow says, so Truncate does not drop lines that
        /// pass the extents' height as it does in Unity. rectExtents is also set even when
        /// updateBounds is false.
        /// </summary>
        public bool Populate(string str, TextGenerationSettings settings)
        {
            m_Characters.Clear();
            m_Lines.Clear();
            m_Verts.Clear();
            m_Extents = Rect.zero;
            str = str ?? "";

            float size = (settings.fontSize > 0 ? settings.fontSize : 14) * (settings.scaleFactor > 0f ? settings.scaleFactor : 1f);
            float glyph = size * 0.5f;
            float lineHeight = size * 1.2f * (settings.lineSpacing > 0f ? settings.lineSpacing : 1f);
            float maxWidth = settings.horizontalOverflow == HorizontalWrapMode.Wrap ? settings.generationExtents.x : 0f;

            var widths = new float[str.Length];
            for (int i = 0; i < str.Length; i++)
                widths[i] = str[i] == '\n' || str[i] == '\r' ? 0f : glyph;
            if (settings.richText)
                foreach (Match tag in s_Tags.Matches(str))
                    for (int i = tag.Index; i < tag.Index + tag.Length; i++)
                        widths[i] = 0f;

            // Break into lines: at '\n', and where a word would pass the wrap width.
            var starts = new List<int> { 0 };
            float x = 0f;
            int lastSpace = -1;
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] == '\n')
                {
                    starts.Add(i + 1);
                    x = 0f;
                    lastSpace = -1;
                    continue;
                }
                if (maxWidth > 0f && x + widths[i] > maxWidth && x > 0f && str[i] != ' ')
                {
                    int start = lastSpace >= 0 ? lastSpace + 1 : i;
                    starts.Add(start);
                    x = 0f;
                    for (int j = start; j < i; j++)
                        x += widths[j];
                    lastSpace = -1;
                }
                if (str[i] == ' ')
                    lastSpace = i;
                x += widths[i];
            }

            float extentsWidth = settings.generationExtents.x;
            float extentsHeight = settings.generationExtents.y;
            var anchor = (int)settings.textAnchor;
            float alignX = (anchor % 3) * 0.5f;
            float alignY = (anchor / 3) * 0.5f;
            float textHeight = starts.Count * lineHeight;
            float top = (1f - settings.pivot.y) * extentsHeight - (extentsHeight - textHeight) * alignY;
            float left = -settings.pivot.x * extentsWidth;

            float minX = float.MaxValue, maxX = float.MinValue;
            for (int l = 0; l < starts.Count; l++)
            {
                int begin = starts[l];
                int end = l + 1 < starts.Count ? starts[l + 1] : str.Length;
                float lineWidth = 0f;
                for (int i = begin; i < end; i++)
                    lineWidth += widths[i];
                float lineX = left + (extentsWidth - lineWidth) * alignX;
                float lineTop = top - l * lineHeight;
                m_Lines.Add(new UILineInfo { startCharIdx = begin, height = (int)lineHeight, topY = lineTop });
                minX = Mathf.Min(minX, lineX);
                maxX = Mathf.Max(maxX, lineX + lineWidth);
                float cx = lineX;
                for (int i = begin; i < end; i++)
                {
                    m_Characters.Add(new UICharInfo { cursorPos = new Vector2(cx, lineTop), charWidth = widths[i] });
                    AddQuad(cx, lineTop - lineHeight, widths[i], lineHeight);
                    cx += widths[i];
                }
            }
            if (str.Length > 0)
                m_Extents = new Rect(minX, top - textHeight, maxX - minX, textHeight);
            return true;
        }

        void AddQuad(float x, float y, float width, float height)
        {
            var white = new Color32(255, 255, 255, 255);
            m_Verts.Add(new UIVertex { position = new Vector3(x, y + height), color = white, uv0 = new Vector2(0f, 1f) });
            m_Verts.Add(new UIVertex { position = new Vector3(x + width, y + height), color = white, uv0 = new Vector2(1f, 1f) });
            m_Verts.Add(new UIVertex { position = new Vector3(x + width, y), color = white, uv0 = new Vector2(1f, 0f) });
            m_Verts.Add(new UIVertex { position = new Vector3(x, y), color = white, uv0 = new Vector2(0f, 0f) });
        }
    }
}
