/*
 * Sprite resource manager that can also unload resources by group name for a recipient.
 */
namespace ObleNia.ResourceSystem
{
    public interface IGraphSpriteResManager: IResManager<IGraphSpriteResource>
    {
        bool UnLoadResourceByGroup(string group, object recipient, bool force=false, bool showLog=true);
    }
}
