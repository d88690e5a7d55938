using UnityEngine;

namespace SwrveUnity.Input
{
    /// <summary>
    /// A proxy class wrapping the Unity input. The only way to have a class
    /// that is properly unit tested while wrapping a class that is not a class
    /// but static methods serving as a singleton ("Input"). Therefore we have an instance
    /// of this class where we can do that same thing.
    /// </summary>
    public interface IInputManager
    {
        /// <summary>
        /// buttonId follows Unity's mouse button numbering, with 0 as the primary button.
        /// </summary>
        bool GetMouseButtonUp(int buttonId);
        bool GetMouseButtonDown(int buttonId);
        Vector3 GetMousePosition();
    }
}
