/*
 * Task item contract exposing editable text, its RectTransform and its colour.
 */
using UnityEngine;

namespace ObleNia.TaskSystem
{
    public interface ITaskText : ITask
    {
        string Text { get; set; }

        RectTransform RectTransform { get; }

        Color Color { get; set; }
    }
}
