// Stand-in for the Unity engine: the blend factors a material's shader takes, and SortingGroup,
// which holds the sorting layer and order of the renderers under it. Nothing is drawn.
namespace UnityEngine.Rendering
{
    public enum BlendMode
    {
        One = 1,
        SrcAlpha = 5,
        OneMinusSrcAlpha = 10
    }

    public sealed class SortingGroup : Behaviour
    {
        public string sortingLayerName { get; set; } = "Default";

        public int sortingOrder { get; set; }
    }
}
