/*
 * Runs a paper-assembly puzzle in which pieces are dragged onto a polygon and locked in place.
 * _onInit reads the polygon path from PolygonsCache, configures the shared Piece settings, and
 * builds one Piece per PieceData entry. InitPuzzle resets them to their configured lock state.
 * Clicking picks up a piece and releasing drops it. A piece locks only if it is on its place and
 * next to a piece that is already locked. When all pieces are locked, _isWin is set and the next
 * FinishLockEvent hides the mask and calls the Lua solved hook.
 */
using System.Collections.Generic;
using ClipperLib;
using Game.Scene;
using Game.UI;
using ObleNia;
using ObleNia.InputSystem;
using ObleNia.Scene;
using ObleNia.Scene.SceneItems;
using UnityEngine;

namespace MiniGames.AssemblePaper
{
    public class AssemblePaper : GameLocation
    {
        #region PieceData

        /// <summary>
        /// Inspector setup per piece. neighbors holds 1-based indices into pieces, and isLock marks
        /// pieces that start already placed.
        /// </summary>
        [System.Serializable]
        public struct PieceData
        {
            public string name;
            public bool isLock;
            public List<int> neighbors;
        }
        #endregion
        
        #region external parameter
        public List<PieceData> pieces;
        public SceneItemSprite itemUnderPieces;
        public string backShadowName;
        public Rect initRect;
        public float radius;
        public float offsDown;
        public float offsUp;
        public float lockZoom;
        public float moveZoom;
        public float timeEffect;
        public Color pieceColor;
        #endregion

        #region internal
        private SceneItemSprite _backShadow;
        private SceneItemMask _mPolygon;
        private List<Piece> _pieces;

        /// <summary>
        /// Index of the held piece in _pieces, or −1 when none is held.
        /// </summary>
        private int _curPiece;

        private bool _isWin;
        #endregion
        
        #region overrides

        protected override void _onInit()
        {
            base._onInit();

            _mPolygon = (SceneItemMask)GetItem("#m_polygon");
            _backShadow = !string.IsNullOrEmpty(backShadowName) ? (SceneItemSprite)GetItem(backShadowName) : null;

            List<IntPoint> path = new List<IntPoint>();
            PolygonsCache polygonsCache = GetComponent<PolygonsCache>();
            IPolygonData polygonData;
            // If the mask has no cached polygon, path stays empty.
            if (polygonsCache.Collection.ContainsKey(_mPolygon.Id) && polygonsCache.Collection.TryGetValue(_mPolygon.Id, out polygonData))
            {
                path = polygonData.Paths[0];
            }

            int orderInLayer = itemUnderPieces.OrderInLayer;
            Vector2 centr = _mPolygon.Position + 0.5f * _mPolygon.Size;
            // Piece settings are static and shared by all pieces. Pieces are drawn five sorting
            // orders above itemUnderPieces.
            Piece.Init(path, centr, radius, offsDown, offsUp, lockZoom, moveZoom, timeEffect, orderInLayer + 5);

            int count = pieces.Count;
            _pieces = new List<Piece>(count);
            for (int i = 0; i < count; i++)
            {
                // Piece items are named 'p' + name, and their shadows 'p' + name + "_shadow".
                string name = 'p' + pieces[i].name;
                Piece newPiece = new Piece((SceneItemSprite)GetItem(name), (SceneItemSprite)GetItem(name + "_shadow"), pieces[i].neighbors);
                newPiece.FinishLockEvent += OnPuzzleWin;
                _pieces.Add(newPiece);
            }

            // init puzzle
            InitPuzzle();
        }

        protected override void _resetState()
        {
            base._resetState();
            InitPuzzle();
        }

        private void InitPuzzle()
        {
            _curPiece = -1;
            _isWin = false;
            
            // _pieces and the inspector list share indices, so entry j configures piece j.
            for (int i = _pieces.Count, j = 0; j < i; j++)
            {
                _pieces[j].ResetPiece(pieces[j].isLock, initRect, pieceColor);
            }
        }
        
        protected override void _onActivate()
        {
            base._onActivate();
            // Passed to the static Piece setup on every activation.
            Piece.InitPieceAnimationHandler(AnimationHandler);
        }

        /// <summary>
        /// A piece held when focus is lost is dropped without the placement check.
        /// </summary>
        protected override void _onFocusLost()
        {
            base._onFocusLost();

            if (_curPiece >= 0)
            {
                DropPiece();
                _curPiece = -1;
            }
        }
        
        protected override bool OnClickItem(ISceneItem item)
        {
            // If an inventory item was selected by click, it goes back to the inventory before a
            // piece can be taken. Nothing is picked while a piece is already held.
            if (base.OnClickItem(item)) return true;
            if (InventoryView.HasItemSelectedByClick)
                InventoryView.ReturnToInventoryItemOnCursor(false, true);

            if (_curPiece >= 0) return false;

            // The search runs from the last piece to the first, and names are compared
            // case-insensitively.
            for (int i = _pieces.Count - 1; i >= 0; i--)
            {
                if (string.Equals(item.Name, _pieces[i].piece.Name, System.StringComparison.OrdinalIgnoreCase))
                {
                    SetItemOnCursor(item, false);
                    _pieces[i].SetOnCursor(InputManager.Instance.PointerPosition);
                    _curPiece = i;
                    SoundPlay("piece_take");
                    return true;
                }
            }
            return false;
        }
        
        protected override void OnDragBegin(ISceneItem item)
        {
            base.OnDragBegin(item);
            if (item != null)
            {
                OnClickItem(item);
            }
        }

        //> Implementation :: When the player tries to place the item into the associated location
        protected override bool OnClickWithItemOnCursor()
        {
            // The piece is always dropped first. It then locks only if it is on its place and has
            // a locked neighbour, so a lock spreads outward from the pieces that start locked.
            if (_curPiece >= 0)
            {
                DropPiece();

                if (_pieces[_curPiece].IsOnPlace() && PieceHasLockNeighbor())
                {
                    _pieces[_curPiece].Lock(true);
                    SoundPlay("piece_placed_ok");

                    // _isWin is set only once every piece reports isLock.
                    bool flag = true;
                    for (int i = _pieces.Count - 1; i >= 0; i--)
                    {
                        if (!_pieces[i].isLock)
                        {
                            flag = false;
                            break;
                        }
                    }

                    if (flag)
                    {
                        _isWin = true;
                    }
                }
                else
                {
                    SoundPlay("piece_put");
                }
                _curPiece = -1;
                return true;
            }
            return base.OnClickWithItemOnCursor();
        }

        protected override void OnDragEnd(ISceneItem item)
        {
            base.OnDragEnd(item);

            if (ItemOnCursor != null)
            {
                OnClickWithItemOnCursor();
            }
        }

        private bool PieceHasLockNeighbor()
        {
            if (_curPiece >= 0)
            {
                List<int> arr = _pieces[_curPiece].neighbors;
                for (int i = arr.Count - 1; i >= 0; i--)
                {
                    // Neighbour numbers are 1-based. For example, neighbors [2, 5] checks
                    // _pieces[1] and _pieces[4].
                    if (_pieces[arr[i] - 1].isLock)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Handles FinishLockEvent from any piece. It acts only when _isWin is already set.
        /// </summary>
        private void OnPuzzleWin()
        {
            if (_isWin)
            {
                FinishPuzzle();

                LuaHelper.CallFunction("extern_OnPuzzleSolved");
            }
        }

        #region cheat menu callback
        /// <summary>
        /// Cheat solve. If the puzzle is not yet won, it clears the cursor, hides the mask and
        /// locks every piece with Lock(false).
        /// </summary>
        protected override void _solve()
        {
            if (!_isWin)
            {
                FinishPuzzle();
                for(int i = _pieces.Count, j = 0; j < i; j++)
                {
                    _pieces[j].Lock(false);
                }
            }
        }
        
        #endregion
        
        private void FinishPuzzle()
        {
            // A quest item on the cursor is removed, and any other item is dropped.
            if (IsItemOnCursor())
            {
                if (ItemOnCursor.IsQuestItem)
                    GameCursor.RemoveItem();
                else
                    DropItemFromCursor();
            }
            _mPolygon.Active = false;
        }
        #endregion

        #region auxiliary functions
        public void HidePieces()
        {
            for (int i = _pieces.Count, j = 0; j < i; j++)
            {
                _pieces[j].piece.Active = false;
            }
        }

        /// <summary>
        /// Requires _curPiece ≥ 0. The piece's shadow, then the piece, then the back shadow (if
        /// any) are raised in order before the piece leaves the cursor.
        /// </summary>
        private void DropPiece()
        {
            DropItemFromCursor();
            SetItemTopOrder(_pieces[_curPiece].pieceShadow);
            SetItemTopOrder(_pieces[_curPiece].piece);
            if (_backShadow != null)
            {
                SetItemTopOrder(_backShadow);
            }
            _pieces[_curPiece].PullOffCursor();
        }
        #endregion
    }
}
