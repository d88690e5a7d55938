using UnityEngine;

namespace ObleNia.TaskSystem
{
    /// <summary>
    /// Task item shown as text, exposing its rect for layout.
    /// Text task with settable text and colour, matching ITaskImage's Color.
    /// </summary>
    public interface ITaskText : ITask
    {
        string Text { get; set; }

        RectTransform RectTransform { get; }

        Color Color { get; set; }
    }
}
