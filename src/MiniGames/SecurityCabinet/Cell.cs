/*
 * Holds one cabinet key slot: its mask, the key first shown there, and the key now hanging in it.
 */
using ObleNia;
using ObleNia.Scene.SceneItems;
using UnityEngine;

namespace MiniGames.SecurityCabinet
{
    public class Cell
    {
        public SceneItemMask cell;
        public SceneItemSprite initKey;
        public SceneItemSprite keyInCell;
        private readonly Vector2 _keyOffset;


        public Cell(SceneItemMask cell, SceneItemSprite initKey)
        {
            this.cell = cell;
            this.initKey = initKey;
            // Records the initial key's Position-plus-height corner relative to the cell's, so
            // HangKey aligns any key the same way; for example, a cell at (100, 200) with height
            // 50 and a key at (110, 220) with height 40 give an offset of (10, 10).
            this._keyOffset = this.initKey.Position + new Vector2(0, this.initKey.Size.y) - (this.cell.Position + new Vector2(0, this.cell.Size.y));
        }

        public void ResetCell()
        {
            initKey.Active = false;
            keyInCell = null;
        }

        public void HangKey(SceneItemSprite key)
        {
            keyInCell = key;
            keyInCell.Position = cell.Position + new Vector2(0, cell.Size.y) + _keyOffset - new Vector2(0, key.Size.y);
            keyInCell.Disabled = false;
        }

        public void TakeKey()
        {
            keyInCell = null;
        }

    }
}
