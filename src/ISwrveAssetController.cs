/*
 * Asks which asset names are on disk, as a set, and whether one named asset is cached.
 */
using System.Collections.Generic;

public interface ISwrveAssetController
{
    HashSet<string> GetAssetsOnDisk();
    bool IsAssetInCache(string asset);
}
