/*
 * Holds one moving sprite and the state its motion uses: positions, forces and an angle;
 * ResetMoveItem clears the position history and forces but leaves angle and curPos unchanged.
 */
using ObleNia.InputSystem;
using ObleNia.Scene.SceneItems;
using UnityEngine;
using UnityEngine.UI;

namespace MiniGames.PurseRummage
{
    /// <summary>
    /// Класс, описывающий движущийся объект
    /// </summary>
    public class MoveItem
    {
        #region Данные
        
        public SceneItemSprite item;
        public Vector2 centerOfMass;
        public float radius;
        public float angle;
        public Vector2 lastPos;
        public Vector2 curPos;
        public int prevNumber;
        public float forceMove;
        public float forceAngle;
        
        #endregion

        public MoveItem(SceneItemSprite item, IPolygonData polygonData)
        {
            this.item = item;
            // The centre of mass is half the size and the radius the half-diagonal: a 60×80 sprite
            // gives (30, 40) and radius 50.
            centerOfMass = this.item.Size * 0.5f;
            radius = centerOfMass.magnitude;
        }
        
        // cброс состояния
        public void ResetMoveItem()
        {
            lastPos = Vector2.zero;
            prevNumber = -1;
            forceMove = 0;
            forceAngle = 0;
        }
    }
}
