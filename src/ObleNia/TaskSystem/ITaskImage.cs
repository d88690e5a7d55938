using ObleNia.ResourceSystem;
using UnityEngine;

namespace ObleNia.TaskSystem
{
    /// <summary>
    /// Task item shown as an image with a settable sprite and tint.
    /// </summary>
    public interface ITaskImage : ITask
    {
        void SetSprite(string spriteName, string groupName, ResourceType type);

        Color Color { get; set; }
    }
}
