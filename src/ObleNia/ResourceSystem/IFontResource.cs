/*
 * Font variant of IResource that exposes a single Unity Font.
 */
using UnityEngine;

namespace ObleNia.ResourceSystem
{
    public interface IFontResource : IResource
    {
        Font Font { get; }
    }
}
