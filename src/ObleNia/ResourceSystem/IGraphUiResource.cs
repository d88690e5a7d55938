namespace ObleNia.ResourceSystem
{
    /// <summary>
    /// Sprite group of the UI.
    /// </summary>
    public interface IGraphUiResource : IGraphGroupResource
    {
    }
}
