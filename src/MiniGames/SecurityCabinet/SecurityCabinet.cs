using System.Collections.Generic;
using ObleNia.Scene;
using ObleNia.Scene.SceneItems;
using UnityEngine;
using Game.Scene;

namespace MiniGames.SecurityCabinet
{
    /// <summary>
    /// Puzzle where keys from the inventory are hung on a grid of cabinetWidth x cabinetHight
    /// cells; it is won when every cell holds the key it was built with.
    /// </summary>
    public class SecurityCabinet : GameLocation
    {
        public int cabinetWidth; //ширина шкафчика
        public int cabinetHight; //высота шкафчика
        public string rightKey; //правильный ключ
        private List<Cell> _cells;
        private Dictionary<string, SceneItemSprite> _keys;
        private Dictionary<string, SceneItemSprite> _shadows; //тени для показа как позиционируется ключ
        private Dictionary<string, Vector2>_shadowsOffset; //смещения теней
        private const string StrKey = "key";
        private Vector2 _shadowOffsetOnCursor; //смещение и сила зума теней когда они держутся в курсоре
        private float _shadowZoomOnCursor;
        private bool _isWin; //выиграна ли уже эта мини-игра
        protected override void _onInit()
        {
            base._onInit();
            // Scene items must follow the names "key" + w + h, "cell_" + w + h and "#s_key" + w +
            // h with 1-based w and h; a missing shadow throws at its LocalPosition read.
            int cells = cabinetWidth * cabinetHight;
            _cells = new List<Cell>(cells);
            _keys = new Dictionary<string, SceneItemSprite>(cells);
            _shadows = new Dictionary<string, SceneItemSprite>(cells);
            _shadowsOffset = new Dictionary<string, Vector2>(cells);
            for (int h = 1; h <= cabinetHight; ++h) //h - счётчик для высоты
            {
                for (int w = 1; w <= cabinetWidth; ++w) //w - счётчик для ширины
                {
                    // Names join w and h with no separator, so on a grid wider or taller than 9
                    // two cells can get the same name and Add throws on the duplicate key.
                    string keyName = StrKey + w + h;
                    SceneItemSprite key = GetItem(keyName) as SceneItemSprite;
                    // Cells are added row by row, so the cell for (w, h) sits at index
                    // (h-1)*cabinetWidth + (w-1).
                    _cells.Add(new Cell(GetItem("cell_" + w + h) as SceneItemMask, key));
                    _keys.Add(keyName, key);
                    SceneItemSprite shadow = GetItem("#s_" + keyName) as SceneItemSprite;
                    _shadows.Add(keyName, shadow);
                    // The authored shadow position is kept so HideShadow can put it back after
                    // ShowShadow moves it.
                    _shadowsOffset.Add(keyName, shadow.LocalPosition);
                }
            }
            // Shadow shift while on the cursor; ShowShadow scales it by the zoom, giving (-23,
            // -23).
            _shadowOffsetOnCursor = new Vector2(-20f, -20f);
            _shadowZoomOnCursor = 1.15f;
            _isWin = false;
            InitPuzzle();
        }
        protected override void _resetState()
        {
            base._resetState();
            InitPuzzle();
        }
        /// <summary>
        /// Runs on init and on every state reset; once won it only greys the cells out and gives no
        /// keys back.
        /// </summary>
        private void InitPuzzle() //создаём или восстанавливаем пазлы
        {
            if (!_isWin)
            {
                int counter = cabinetWidth * cabinetHight;
                for (int n = 0; n < counter; ++n) //обнуляем ячейки
                {
                    _cells[n].ResetCell();
                }
                List<int> cells = new List<int>(counter);
                for (int h = 1; h <= cabinetHight; ++h) //заполняем очередь ячеек
                {
                    for (int w = 1; w <= cabinetWidth; ++w)
                    {
                        // Same index formula as the cell order in _onInit; for a 3-wide grid, w=2
                        // and h=2 gives 4.
                        cells.Add((h-1)*cabinetWidth + (w-1));
                    }
                }
                for (; counter > 0; --counter) //добавляем ключи в инвентарь в случайном порядке
                {
                    // Picks one of the remaining indices and removes it below, so every key is
                    // handed out once in random order.
                    int rand = Random.Range(0, counter);
                    string keyName = _cells[cells[rand]].initKey.Name; //ищем ключ ячейки
                    // The check stops a reset from adding a second copy of a key that is still in
                    // the inventory.
                    if (!inventory.HasItem(keyName))
                    {
                        inventory.Add(keyName, false); //добавляем ключ в инвентарь
                    }
                     cells.RemoveAt(rand);
                }
            }
            else
            {
                DeactiveKeysAndCells();
            }
        }
        protected override void _onFocusLost() //при переходе в другую локацию
        {
            base._onFocusLost();
            // A key left on the cursor when leaving the location goes back to the inventory, so it
            // is not lost.
            if (IsItemOnCursor())
            {
                if (ItemOnCursor.IsQuestItem)
                {
                    GameCursor.RemoveItem();
                }
                else 
                {
                    // The name is read first because the item is no longer on the cursor after the
                    // drop.
                    var itemName = ItemOnCursor.Name;
                    DropItemFromCursor(CursorItemDropTypes.Drop);
                    PutKeyInInventory(itemName); //если это ключ - кладём в инвентарь
                }
            }
        }
        public override void SetItemOnCursor(ISceneItem item, bool hideChildren = true) //когда ключ в курсоре, он становится серым и показывается его тень
        {
            // Any item whose name starts with "key", whatever its case, is handled as a cabinet
            // key.
            var itemKey = item.Name.StartsWith(StrKey, System.StringComparison.OrdinalIgnoreCase);
            if (itemKey)
            {
                // The hot spot is the key's centre, so drops and cell hits are measured from the
                // middle of the key.
                item.HotSpot = 0.5f*item.Size;
                 item.Disabled = true;
            }
            base.SetItemOnCursor(item, hideChildren);
            if (itemKey)
            {
                ShowShadow(item.Name);
            }
        }
        protected override bool OnClickWithItemOnCursor() //если ключ в курсоре и под ним ячейка - кладём ключ в ячейку
        {
            if (ItemOnCursor.Name.StartsWith(StrKey, System.StringComparison.OrdinalIgnoreCase))
            {
                int n = CellNumber();
                if (n >= 0)
                {
                    PutKeyInCell(n);
                    // Only a hit on a cell takes the key out of the inventory; a miss falls
                    // through to the base handling.
                    InventoryView.RemoveSelectedItem();
                    return true;
                }
            }
            return base.OnClickWithItemOnCursor();
        }
        protected override void OnDragBegin(ISceneItem item) //когда начали тянуть ключ из ячейки
        {
            base.OnDragBegin(item);
            if (InventoryView.HasItemSelectedByClick)
            {
                InventoryView.ReturnToInventoryItemOnCursor(false, true);
            }
            // Cell 0 stands for all cells: after a win or solve DeactiveKeysAndCells turns every
            // cell off and keys can no longer be dragged out.
            if (!_cells[0].cell.Active || item == null)//когда все ключи стоят по ячейкам, отключаем функцию ниже
            {
                return;
            }
            if (ItemOnCursor != null)
            {
                return;
            }
            // The cell is found by the id of either the cell or the key hanging in it.
            int n = CellNumber(item.Id); //ищем ячейку, в которой ключ находится и берём его
            SceneItemSprite key =_cells[n].keyInCell;
            // An empty cell gives nothing to drag.
            if (key != null)
            {
                SetItemOnCursor(key);
                // The key must be on the cursor before TakeKey empties the cell.
                _cells[n].TakeKey();
                SoundPlay("key_take");
            }
        }
        protected override void OnDragEnd(ISceneItem item) //когда отпустили ключ в определённом месте
        {
            base.OnDragEnd(item);
            // Only keys listed in _keys are placed; other cursor items keep the base behaviour.
            if (ItemOnCursor == null || !_keys.ContainsKey(ItemOnCursor.Name))
            {
                return;
            }
            // Uses the same point as click placement, the key's centre, not the pointer.
            Vector2 pos = GameCursor.ItemOnCursor.Position + GameCursor.ItemOnCursor.HotSpot;
            for (int n = _cells.Count - 1; n >= 0; --n) //ищем ячейку, куда мы положили ключ
            {
                Cell cell = _cells[n];
                // A drop outside every cell leaves the key on the cursor.
                Rect rect = new Rect(cell.cell.Position, cell.cell.Size);
                {
                    if (rect.Contains(pos))
                    {
                        PutKeyInCell(n); //вызываем функцию для помещения ключа в ячейку
                        return;
                    }
                }
            }
        }
        protected override bool OnClickWithItemOnCursorInInventory() //ключ вернули в инвентарь - убираем его тень
        {
            if (ItemOnCursor.Name.StartsWith(StrKey, System.StringComparison.OrdinalIgnoreCase))
            {
                HideShadow(ItemOnCursor.Name);
                return true;
            }
            return base.OnClickWithItemOnCursorInInventory();
        }
        private void OnPuzzleWin()
        {
            DeactiveKeysAndCells();
            SoundPlay("success");
            LuaHelper.CallFunction("extern_OnPuzzleSolved"); //колбэк при победе
        }
        protected override void _solve() //решить паззл
        {
            // A quest item is removed outright; anything else is dropped before the keys are hung.
            if(IsItemOnCursor())
            {
                if (ItemOnCursor.IsQuestItem)
                {
                    GameCursor.RemoveItem();
                }
                else
                {
                DropItemFromCursor(CursorItemDropTypes.Drop);
                }
            }
            if (!_isWin)
            {
                // Each key is taken from the inventory if it is there, then hung in its own cell.
                for (int n = _cells.Count - 1; n >= 0; --n) //кладём в каждую ячейку её ключ
                {
                    Cell cell = _cells[n];
                    string itemName = cell.initKey.Name;
                    int itemIndex = inventory.IndexOf(itemName);
                    if (itemIndex != -1)
                    {
                        inventory.Remove(itemIndex);
                    }
                    // The key sprite is turned on because inventory keys were kept hidden in the
                    // scene.
                    _keys[itemName].Active = true;
                    cell.HangKey(_keys[itemName]);
                }
            }
            DeactiveKeysAndCells();
        }
        public void Win() //отмечаем, что мини-игра уже выиграна
        {
            _isWin = true;
        }
        /// <summary>
        /// Only the key named by rightKey stays usable; all other keys are greyed out.
        /// </summary>
        private void DeactiveKeysAndCells() //убираем ячейки и неважные ключи
        {
            for (int n = _cells.Count - 1; n >= 0; --n)
            {
                Cell cell = _cells[n];
                cell.cell.Active = false; //сделай ячейки неактивными
                if(!string.Equals(cell.initKey.Name, rightKey, System.StringComparison.OrdinalIgnoreCase))
                {
                    cell.initKey.Disabled = true; //делаем неактивные ключи серыми
                }
            }
        }
        private int CellNumber(int itemId)
        {
            for (int n = _cells.Count - 1; n >= 0; --n)
            {
                Cell cell = _cells[n];
                if (itemId == cell.cell.Id || (cell.keyInCell != null &&  itemId == cell.keyInCell.Id))
                {
                    return n;
                }
            }
            return -1;
        }
        /// <summary>
        /// Returns -1 when no cell is under the point; cells are checked from last to first.
        /// </summary>
        private int CellNumber() //ищем номер ячейки, под курсором
        {
            Vector2 pos = ObleNia.InputSystem.InputManager.Instance.PointerPosition;
            // A key dragged out of the inventory is aimed by its centre, while a key picked by
            // click is aimed by the pointer.
            if (GameCursor.HasCursorItemFromInventory && !InventoryView.HasItemSelectedByClick)
            {
                pos = GameCursor.ItemOnCursor.Position + GameCursor.ItemOnCursor.HotSpot; //если предмет вытянут из инвентаря, используем позицию предмета в курсоре, иначе - позицию самого курсора
            }
            for (int n = _cells.Count - 1; n>= 0; --n)
            {
                Cell cell = _cells[n];
                Rect rect = new Rect(cell.cell.Position, cell.cell.Size);
                if (rect.Contains(pos))
                {
                    return n;
                }
            }
            return -1;
        }
       private void PutKeyInCell(int n) //положить ключ в ячейку
       {
           string keyName = ItemOnCursor.Name; //ищем имя ключа
           // Name and shadow are handled before the drop, because after it the cursor no longer
           // holds this key.
           HideShadow(keyName);
           DropItemFromCursor(CursorItemDropTypes.Drop); //перемещаем ключ в ячейку
           Cell cell_target = _cells[n];
           // Swap: the key already in the cell goes onto the cursor while the new one is hung in
           // its place.
           if (cell_target.keyInCell != null)
           {
                //если в ячейке уже есть ключ, меняем местами: старый ключ берём в курсор
                SetItemOnCursor(cell_target.keyInCell);
                SoundPlay("key_swap");
           }
           else
           {
                SoundPlay("key_put");
           }
           cell_target.HangKey(_keys[keyName]);
           // Checked after every placement, including a swap, so the last correct key wins at
           // once.
           if (CheckWin()) //проверяем, верна ли комбинация
           {
                OnPuzzleWin();
           }
       }
       private void PutKeyInInventory(string keyName) //достаём ключ из курсора обратно в инвентарь, убирая его тень
       {
           HideShadow(keyName);
           // The scene copy is hidden because the inventory now holds the key.
           GetItem(keyName).Active = false;
           inventory.Add(keyName, false);
       }
       private void ShowShadow(string keyName) //показ тени
       {
           SceneItemSprite shadow =  _shadows[keyName];
           shadow.Active = true;
           shadow.LocalPosition = _shadowOffsetOnCursor * _shadowZoomOnCursor;
           shadow.Scale = _shadowZoomOnCursor * Vector2.one;
       }
       private void HideShadow(string keyName) //убрать тень
       {
           SceneItemSprite shadow = _shadows[keyName];
           shadow.Active = false;
           shadow.LocalPosition = _shadowsOffset[keyName];
           shadow.Scale = Vector2.one;
       }
       private bool CheckWin() //метод-сборка результата
       {
            for (int n=_cells.Count-1; n>=0; --n)
            {
                Cell cell = _cells[n];
                // One empty cell or one wrong key means the puzzle is not solved.
                if (cell.keyInCell == null || cell.initKey.Id != cell.keyInCell.Id)
                {
                    return false;
                }
            }
            return true;
       }
    }
}
