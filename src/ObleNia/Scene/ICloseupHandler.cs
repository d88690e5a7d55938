/*
 * Close-up view that can be toggled and placed by camera and integer rect, with a close-click
 * callback.
 */
using System;
using UnityEngine;

namespace ObleNia.Scene
{
    public interface ICloseupHandler
    {
        Action OnClickClose { get; set; }
        void SetActive(bool value);
        void SetRect(Camera renderCamera, int x, int y, int width, int height);
    }
}
