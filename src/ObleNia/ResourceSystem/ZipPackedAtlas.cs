/*
 * Points to one atlas inside a zip pack, with its sprite list name, locale and format.
 */
namespace ObleNia.ResourceSystem
{
    public class ZipPackedAtlas
    {
        public ZipPack zipPack;
        public string spriteListName;
        public string atlasLocale;
        public GraphResourcesFormats atlasFormat;
    }
}
