// Stand-in for the Unity engine: immediate-mode GUI, gizmos, blits and the device description.
// Nothing is drawn.
using System;

namespace UnityEngine
{
    public sealed class GUIContent
    {
        public string text { get; set; }
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public sealed class GUIStyle
    {
        readonly GUIStyleState m_Normal = new GUIStyleState();

        public TextAnchor alignment { get; set; }

        public int fontSize { get; set; }

        public GUIStyleState normal
        {
            get { return m_Normal; }
        }
    }

    public static class GUI
    {
        public static void Label(Rect position, GUIContent content, GUIStyle style)
        {
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }
    }

    public enum DeviceType
    {
        Unknown = 0,
        Handheld = 1,
        Console = 2,
        Desktop = 3
    }

    // The machine the stand-in runs on, described as the engine describes a device.
    public static class SystemInfo
    {
        public static string deviceModel
        {
            get { return Environment.MachineName; }
        }

        public static DeviceType deviceType
        {
            get { return DeviceType.Desktop; }
        }

        public static int systemMemorySize
        {
            get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
        }

        public static bool supportsImageEffects
        {
            get { return true; }
        }

        // Uncompressed formats and ETC1, which every Android GPU reads; PVRTC and DXT are vendor formats.
        public static bool SupportsTextureFormat(TextureFormat format)
        {
            return format == TextureFormat.ARGB32 || format == TextureFormat.RGBA32 || format == TextureFormat.ETC_RGB4;
        }
    }
}
