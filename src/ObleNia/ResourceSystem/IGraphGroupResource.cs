/*
 * Graphic resource that holds named loaded sprites, fetched directly or through a TryGet lookup
 * that reports success.
 */
using UnityEngine;

namespace ObleNia.ResourceSystem
{
    public interface IGraphGroupResource: IGraphResource
    {
        LoadedSprite GetLoadedSprite(string spriteName, bool showLog=true);
        bool TryGetSprite(string spriteName, out Sprite sprite);
        SerializableDictionary<string, LoadedSprite> LoadedSprites { get; }
    }
}
