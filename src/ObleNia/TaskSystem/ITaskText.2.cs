using UnityEngine;

namespace ObleNia.TaskSystem
{
    /// <summary>
    /// Text task with settable text and colour, matching ITaskImage's Color.
    /// </summary>
    public interface ITaskText : ITask
    {
        string Text { get; set; }
        Color Color { get; set; }
    }
}
