/*
 * Task item contract adding sprite loading by name, group and resource type, plus tint colour.
 */
using ObleNia.ResourceSystem;
using UnityEngine;

namespace ObleNia.TaskSystem
{
    public interface ITaskImage : ITask
    {
        void SetSprite(string spriteName, string groupName, ResourceType resourceType);

        Color Color { get; set; }
    }
}
