/*
 * Sets the Canvas scale factor and its reference pixels per unit to the global graphics PPU, both
 * on Awake and on editor Reset.
 */
using UnityEngine;

[ExecuteInEditMode, RequireComponent(typeof(Canvas))]
public class SceneCanvasSetUp : MonoBehaviour
{
    protected void Awake()
    {
        Reset();
    }

    protected void Reset()
    {
        var ppu = AppGlobal.GraphResProfile.Ppu;
        var canvas = GetComponent<Canvas>();
        canvas.scaleFactor = ppu;
        canvas.referencePixelsPerUnit = ppu;
    }
}
