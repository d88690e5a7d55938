/*
 * Holds the three sprites behind the flashlight: the carried device, the light mask and an
 * optional copy lying in the scene. It moves the device in and out of use by switching which of
 * them are active, and gives the mask centre and radius that the puzzles test positions against.
 */
using ObleNia.Scene.SceneItems;
using UnityEngine;

namespace MiniGames.UvFlashlightSearch
{
    public class Flashligh
    {
        public SceneItemSprite device;
        public SceneItemSprite mask;
        public SceneItemSprite deviceLie;
        public float maskRadius;

        public Flashligh(SceneItemSprite device, SceneItemSprite mask, SceneItemSprite deviceLie)
        {
            this.device = device;
            this.mask = mask;
            this.deviceLie = deviceLie;
            // The radius is half the larger mask side; a 120 by 80 mask gives 60.
            maskRadius = 0.5f * Mathf.Max(this.mask.Size.x, this.mask.Size.y);
        }

        public void ResetFlashlight(bool flashlightFromInventory)
        {
            device.Active = false;
            mask.Active = false;
            if (flashlightFromInventory && deviceLie != null)
            {
                deviceLie.Active = false;
            }
        }
        
        public Vector2 MaskCenter()
        {
            // Position plus half of Size, so Position is treated as the item's corner.
            return mask.Position + 0.5f * mask.Size;
        }
        
        public void TakeDevice(Vector2 pos)
        {
            device.Active = true;
            // Offsets by half the size so the device is centred on pos.
            device.Position = pos - 0.5f * device.Size;
            if (deviceLie != null)
            {
                deviceLie.Active = false;
            }
        }

        public void PutDevice()
        {
            device.Active = false;
            if (deviceLie != null)
            {
                deviceLie.Active = true;
                // The parked copy stays visible but is set to Disabled.
                deviceLie.Disabled = true;
            }
        }
    }
}
