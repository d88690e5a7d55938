using ObleNia.ResourceSystem;
using UnityEngine;

namespace ObleNia.TaskSystem
{
    public interface ITaskImage : ITask
    {
        /// <summary>
        /// The sprite is looked up by name within a group and a resource type.
        /// </summary>
        void SetSprite(string spriteName, string groupName, ResourceType resourceType);
        Color Color { get; set; }
    }
}
