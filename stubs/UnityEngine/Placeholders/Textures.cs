// Stand-in for the Unity engine: textures, sprites, materials, shaders and meshes. Nothing is drawn;
// these hold the sizes, values and keywords the game sets and reads, and pixels are not kept.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public enum TextureFormat
    {
        ARGB32 = 5,
        RGBA32 = 4,
        DXT5 = 12,
        PVRTC_RGB2 = 30,
        PVRTC_RGBA2 = 31,
        PVRTC_RGB4 = 32,
        PVRTC_RGBA4 = 33,
        ETC_RGB4 = 34
    }

    public enum SpriteMeshType
    {
        FullRect = 0,
        Tight = 1
    }

    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;

        public int width
        {
            get { return m_Width; }
        }

        public int height
        {
            get { return m_Height; }
        }

        public FilterMode filterMode { get; set; }

        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        static Texture2D s_White;

        /// <summary>
        /// textureFormat and mipChain are dropped and no pixels are allocated; Unity keeps the
        /// format and builds a mip chain when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = width;
            m_Height = height;
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain)
        {
        }

        public static Texture2D whiteTexture
        {
            get { return s_White ?? (s_White = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" }); }
        }

        /// <summary>
        /// Empty here; Unity writes the colour into the texture's readable copy, which Apply then
        /// uploads.
        /// </summary>
        public void SetPixel(int x, int y, Color color)
        {
        }

        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }

        /// <summary>
        /// Empty here, so width and height stay as constructed; Unity fills the texture from the
        /// raw bytes.
        /// </summary>
        public void LoadRawTextureData(IntPtr data, int size)
        {
        }

        // Takes the size from PNG or JPEG data; other data is refused, as the engine refuses it.
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null)
                return false;
            // Only the header is read, so a PNG with damaged image data still returns true here,
            // while Unity decodes the whole image and returns false when that fails;
            // markNonReadable is ignored.
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
            {
                m_Width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                m_Height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
                return true;
            }
            if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                // Walk the JPEG segments up to a start-of-frame marker.
                int i = 2;
                while (i + 9 < data.Length && data[i] == 0xFF)
                {
                    int marker = data[i + 1];
                    int length = (data[i + 2] << 8) | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        m_Height = (data[i + 5] << 8) | data[i + 6];
                        m_Width = (data[i + 7] << 8) | data[i + 8];
                        return true;
                    }
                    i += 2 + length;
                }
            }
            m_Width = 8;
            m_Height = 8;
            return false;
        }
    }

    public sealed class RenderTexture : Texture
    {
    }

    public sealed class Sprite : Object
    {
        Texture2D m_Texture;
        Rect m_Rect;
        Vector2 m_Pivot;
        float m_PixelsPerUnit;

        Sprite()
        {
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);
        }

        // pivot is relative to the rect (0..1).
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            // extrude, meshType and border are dropped: vertices always give the full rect,
            // whereas Unity builds a tight outline mesh for SpriteMeshType.Tight and keeps the
            // border.
            return new Sprite { m_Texture = texture, m_Rect = rect, m_Pivot = pivot, m_PixelsPerUnit = pixelsPerUnit };
        }

        public Texture2D texture
        {
            get { return m_Texture; }
        }

        public Rect rect
        {
            get { return m_Rect; }
        }

        public float pixelsPerUnit
        {
            get { return m_PixelsPerUnit; }
        }

        // The sprite's extent in world units around its pivot.
        public Bounds bounds
        {
            get
            {
                var size = m_Rect.size / m_PixelsPerUnit;
                var center = Vector2.Scale(new Vector2(0.5f, 0.5f) - m_Pivot, size);
                return new Bounds(center, new Vector3(size.x, size.y, 0.2f));
            }
        }

        // The full-rect mesh: four corners in world units around the pivot, two triangles.
        public Vector2[] vertices
        {
            get
            {
                var min = (Vector2)bounds.min;
                var size = m_Rect.size / m_PixelsPerUnit;
                return new[] { min, min + new Vector2(0f, size.y), min + size, min + new Vector2(size.x, 0f) };
            }
        }

        public ushort[] triangles
        {
            get { return new ushort[] { 0, 1, 2, 2, 3, 0 }; }
        }

        public Vector2[] uv
        {
            get
            {
                float w = m_Texture != null && m_Texture.width > 0 ? m_Texture.width : m_Rect.width;
                float h = m_Texture != null && m_Texture.height > 0 ? m_Texture.height : m_Rect.height;
                var min = new Vector2(m_Rect.xMin / w, m_Rect.yMin / h);
                var max = new Vector2(m_Rect.xMax / w, m_Rect.yMax / h);
                return new[] { min, new Vector2(min.x, max.y), max, new Vector2(max.x, min.y) };
            }
        }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();

        Shader()
        {
        }

        // Any shader name is found: shaders are engine content that this stand-in does not hold.
        public static Shader Find(string name)
        {
            // Unity returns null for a name it cannot find.
            return new Shader { name = name };
        }

        public bool isSupported
        {
            // Always true here; Unity reports false when the shader cannot run on the device's
            // graphics hardware.
            get { return true; }
        }

        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                int id;
                if (!s_Ids.TryGetValue(name, out id))
                    s_Ids[name] = id = s_Ids.Count + 1;
                return id;
            }
        }
    }

    public class Material : Object
    {
        readonly Dictionary<int, object> m_Properties = new Dictionary<int, object>();
        readonly HashSet<string> m_Keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            enableInstancing = source.enableInstancing;
            foreach (var pair in source.m_Properties)
                m_Properties[pair.Key] = pair.Value;
            m_Keywords.UnionWith(source.m_Keywords);
        }

        public Shader shader { get; private set; }

        public bool enableInstancing { get; set; }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public void EnableKeyword(string keyword) { m_Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return m_Keywords.Contains(keyword); }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { m_Properties[nameID] = value; }
        public void SetInt(int nameID, int value) { m_Properties[nameID] = value; }
        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { m_Properties[nameID] = value; }
        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { m_Properties[nameID] = value; }

        public Texture GetTexture(string name)
        {
            object value;
            return m_Properties.TryGetValue(Shader.PropertyToID(name), out value) ? value as Texture : null;
        }
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; }

        public Vector2[] uv { get; set; }

        public int[] triangles { get; set; }
    }
}
