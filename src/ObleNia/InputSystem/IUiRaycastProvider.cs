/*
 * Reports whether the pointer is over UI, resets that flag, and returns EventSystems raycast
 * results.
 */
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace ObleNia.InputSystem
{
    public interface IUiRaycastProvider
    {
        bool HasPointerOverUIObject { get; }
        void ResetHasPointerOverUIObject();
        List<RaycastResult> GetRaycastResults();
    }
}
