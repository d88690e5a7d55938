/*
 * Displays the items of the shared inventory as a row of cell panels and turns clicks and drags on
 * those cells into moves of an item between the inventory and the game cursor. Inventory add and
 * remove events grow the cell pool and rebind the cells. The arrow buttons and the scroll rect
 * move the visible window, whose start is kept in _cellsViewOffset. Picking an item, by click or
 * by drag, stores its index in _selectedInvItem and hands the item to the cursor;
 * InternalReturnToInventoryItemOnCursor later puts it back, swaps it or inserts it, and
 * SkipSelection clears the highlight, the caption and the index. Enabling binds all handlers and
 * disabling unbinds them, and both reset the selection.
 */
using System;
using System.Collections.Generic;
using Game.TutorialSystem;
using ObleNia;
using ObleNia.Audio;
using ObleNia.InputSystem;
using ObleNia.Scene;
using ObleNia.TaskSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game.UI
{
    /// <summary>
    /// Represents and manages display of inventory with items.
    /// Contains logic about selections, cell's count.
    /// Warning:
    ///     All work with inventory content should be described here!
    /// </summary>
    [DisallowMultipleComponent]
    public class InventoryView : MonoBehaviour, IInventoryView
    {
        /// <summary>
        /// Set by the first Awake; a later instance logs an error and leaves it pointing at the
        /// first one.
        /// </summary>
        public static IInventoryView Instance { get; private set; }

        #region Save Fields

        /// <summary>
        /// Container for content. Use it for manage items indices and content of the view.
        /// Important!!! Method UpdateContent must call after set or update.
        /// </summary>
        [SerializeField]
        protected PanelContentAbstract contentInv;

        /// <summary>
        /// Button for scroll left.
        /// </summary>
        [SerializeField]
        protected Button arrowLeft;

        /// <summary>
        /// Button for scroll right.
        /// </summary>
        [SerializeField]
        protected Button arrowRight;

        /// <summary>
        /// Background of the caption with name of item in inventory.
        /// </summary>
        [SerializeField]
        protected RectTransform captionBack;

        /// <summary>
        /// Text information with name of item in inventory.
        /// </summary>
        [SerializeField]
        protected Text captionText;

        /// <summary>
        /// Count of visible cells.
        /// </summary>
        [SerializeField]
        protected int widthInCells;

        /// <summary>
        /// Size of one cell.
        /// </summary>
        [SerializeField]
        protected Vector2 cellSize;

        /// <summary>
        /// Prefab of cell.
        /// </summary>
        [SerializeField]
        protected GameObject cellPrefab;

        /// <summary>
        /// Scroll rect for arrows button.
        /// </summary>
        [SerializeField]
        protected ScrollRect invScrollRect;

        #endregion

        #region Fields

        /// <summary>
        /// Singletons cached in Awake; every selection, drag and return path reads the cursor and
        /// the inventory through these.
        /// </summary>
        private IGameCursor _gameCursor;
        private IInventory _inventory;
        /// <summary>
        /// Same object as contentInv, seen through its interface: cells are created through
        /// contentInv but counted and enumerated through this.
        /// </summary>
        private IPanelContent _content;

        // Offset for current start of displayed items. 
        private int _cellsViewOffset;

        // Select indices
        private int _selectedInvItem;

        // Selection effect
        private LTDescr _selectionEffect;

        // Panel of selection effect
        private PanelInventoryItem _selectionEffectPanel;

        /// <summary>
        /// One events object shared by every cell through SetInventoryItem, so assigning or
        /// clearing its delegates in BindEvents and UnBindEvents connects or disconnects all cells
        /// at once.
        /// </summary>
        private readonly PanelInventoryItemEvents _panelInventoryItemEvents = new PanelInventoryItemEvents();
        /// <summary>
        /// Supplies the UI raycast hits under the pointer that GetItemUnderCursor matches against
        /// cell game objects.
        /// </summary>
        private readonly IUiRaycastProvider _uiRaycastProvider = new UiRaycastProvider();
        /// <summary>
        /// Default take and put sound keys, used when ItemTakeSoundKey or ItemPutSoundKey is unset
        /// or returns null.
        /// </summary>
        private const string SndItemTake = "common:inventory_item_take";
        private const string SndItemPut = "common:inventory_item_put";
        #endregion

        #region Unity methods

        protected void Awake()
        {
            // A second instance logs and returns here without taking Instance or caching the
            // inventory, cursor and content references.
            if (Instance != null)
            {
                Debug.LogErrorFormat("Allowed only one instance of inventory view.");
                return;
            }
            Instance = this;
            _inventory = Inventory.Instance;
            // Start with the first cell at the left edge of the view.
            _cellsViewOffset = 0;
            _content = contentInv;
            _gameCursor = GameCursor.Instance;
        }

        /// <summary>
        /// Runs after Awake; handlers are attached on every enable and detached on every disable,
        /// and both reset the selection so nothing stays picked across a toggle.
        /// </summary>
        protected virtual void OnEnable()
        {
            BindEvents();
            SkipSelection();
        }

        protected virtual void OnDisable()
        {
            UnBindEvents();
            SkipSelection();
        }

        #endregion

        /// <summary>
        /// Removes by the stored index; -1 means nothing is picked, so the call does nothing then.
        /// </summary>
        public void RemoveSelectedItem()
        {
            if (_selectedInvItem != -1)
            {
                _inventory.Remove(_selectedInvItem);
                SkipSelection();
            }
        }

        /// <summary>
        /// Show or hide inventory display.
        /// </summary>
        public virtual bool Active
        {
            // Showing adds cells until there are at least as many as items, refreshes resource
            // keys, rebinds every cell and then drops any selection; hiding only hides the
            // caption. Cells are never removed here, so surplus cells stay and receive a null item
            // in UpdateContent.
            set
            {
                if (value)
                {
                    while (_content.Count < _inventory.Count)
                    {
                        contentInv.AddItem("inv_item");
                    }
                    _inventory.UpdateResourceKeys();
                    UpdateContent();
                    SkipSelection();
                }
                else
                {
                    SetCaptionText();
                }
                _content.Active = value;
            }
            get { return _content.Active; }
        }

        #region Public actions

        /// <summary>
        /// Action about user begins drag item in inventory. 
        /// Ex. for blocking item actions.
        /// </summary>
        public Action OnDragBeginItemFromInventory { get; set; }

        /// <summary>
        /// Action about user ends scene item drag.
        /// </summary>
        public Action OnDrageEndItemFromInventory { get; set; }

        /// <summary>
        /// Public entry that always allows a swap with the item under the pointer; with
        /// onlyItemsFromInventory true, an item that is not already in the inventory stays on the
        /// cursor.
        /// </summary>
        public virtual void ReturnToInventoryItemOnCursor(
            bool onlyItemsFromInventory = false, 
            bool playReturnSound = true)
        {
            InternalReturnToInventoryItemOnCursor(onlyItemsFromInventory, true, playReturnSound);
        }

        /// <summary>
        /// Returns the item of the first cell whose game object is among the current UI raycast
        /// hits, or null when nothing is hit or no cell matches; an empty cell that is hit also
        /// yields its null item.
        /// </summary>
        public virtual IInventoryItem GetItemUnderCursor()
        {
            var raycastResults = _uiRaycastProvider.GetRaycastResults();

            if (raycastResults.Count == 0)
            {
                return null;
            }

            foreach (var panelItem in _content.ItemsCollection)
            {
                var invPanel = panelItem as PanelInventoryItem;
                if (invPanel != null &&
                    raycastResults.Exists(x => x.gameObject.GetInstanceID() == invPanel.GameObjectId))
                {
                    return invPanel.InventoryItem;
                }
            }

            return null;
        }

        /// <summary>
        /// Simulates a click, with a fresh pointer event, on each cell whose item matches the name;
        /// the loop does not stop at the first match, and the selection is dropped before every
        /// click.
        /// </summary>
        public void SelectItem(string invItemName)
        {
            foreach (var panelItem in _content.ItemsCollection)
            {
                var panel = (PanelInventoryItem) panelItem;
                if (panel.InventoryItem != null && panel.InventoryItem.NameEquals(invItemName))
                {
                    SkipSelection();
                    OnClickInternal(panel, new PointerEventData(EventSystem.current));
                }
            }
        }

        #endregion

        #region Mouse Actions

        protected virtual void OnClick(PanelInventoryItem sender, PointerEventData eventData)
        {
            OnClickInternal(sender, eventData);
        }

        /// <summary>
        /// Drag pick: close any tutorial, put back an item already picked (inventory items only, no
        /// swap, no sound), then take the dragged item onto the cursor. If the cursor still holds
        /// an item at that point, the drag is ignored and no begin callback fires.
        /// </summary>
        protected virtual void OnBeginDrag(PanelInventoryItem sender, PointerEventData eventData)
        {
            CloseTutorial();

            // If user drag item which selected by click
            if (_selectedInvItem != -1)
            {
                InternalReturnToInventoryItemOnCursor(true, false, false);
            }

            if (_gameCursor.ItemOnCursor != null)
            {
                return;
            }

            var invItem = sender.InventoryItem;
            // The index is -1 when the dragged cell holds no inventory item; then nothing is
            // taken, but the begin callback still runs.
            _selectedInvItem = _inventory.IndexOf(invItem);

            if (_selectedInvItem != -1)
            {
                eventData.Use();
                sender.EnablePreview(false);

                // An existing caption stays where it is; one is only shown when none is visible.
                if (!captionBack.gameObject.activeInHierarchy)
                {
                    SetCaptionText(sender.InventoryItem.Description, sender.transform as RectTransform);
                }

                // A drag passes true here where a click passes false; if the cursor ends up empty,
                // the method leaves before the sound and the callback.
                _gameCursor.SetItem(invItem, true);
                if (_gameCursor.ItemOnCursor == null)
                {
                    return;
                }
                // Raises the dragged item above the UI so it stays visible over the inventory
                // panel.
                _gameCursor.ItemOnCursor.SortingLayer = Layer.OverUI;
                PlaySound(ItemTakeSoundKey, sender.InventoryItem, SndItemTake);
            }

            if (OnDragBeginItemFromInventory != null)
            {
                OnDragBeginItemFromInventory();
            }
        }

        protected virtual void OnDrag(PanelInventoryItem sender, PointerEventData eventData)
        {}

        /// <summary>
        /// Acts only while a pick is in progress. Dropped over the scene, the item stays on the
        /// cursor and stays picked, and only OnDrageEndItemFromInventory fires. Dropped anywhere
        /// else, OnEndDragItemInInventory receives the cursor item, which is then returned with
        /// swapping allowed and with items not yet in the inventory accepted.
        /// </summary>
        protected virtual void OnEndDrag(PanelInventoryItem sender, PointerEventData eventData)
        {
            // Если ранее был выбран элемент инвенторя, то игнорируем удаление этого элемента из инвентаря 
            if (_selectedInvItem != -1)
            {
                eventData.Use();
                // Если целью предмета является игровая сцена, то пропускаем дальнейшую его обработку
                if (_gameCursor.HasCursorOver(CursorOverType.Scene))
                {
                    if (OnDrageEndItemFromInventory != null)
                    {
                        OnDrageEndItemFromInventory();
                    }
                }
                else
                {
                    // Возврат предмета в инвентарь
                    if (OnEndDragItemInInventory != null)
                    {
                        OnEndDragItemInInventory(_gameCursor.ItemOnCursor);
                    }

                    ReturnToInventoryItemOnCursor(false);
                }
            }
        }

        #endregion

        #region Action with Inventory Items

        /// <summary>
        /// Each add event creates at most one new cell, which keeps the cell count in step with the
        /// item count when items arrive one by one; then all cells are rebound.
        /// </summary>
        protected virtual void OnAddItem(string itemName)
        {
            if (_content.Count < _inventory.Count)
            {
                contentInv.AddItem("inv_item");
            }
            UpdateContent();
        }

        /// <summary>
        /// Drops the selection only when the removed index is the picked one. When the row now ends
        /// before the right edge of the view, the window moves one cell left: with 6 items left, 5
        /// visible cells and offset 2, delta is 6 - 7 = -1, so the offset becomes 1 and the scroll
        /// goes to 1 * (1 / (6 - 5)) = 1.0.
        /// </summary>
        protected virtual void OnRemoveItem(string itemName, int index)
        {
            // Если в жертву был выбран предмет которого удаляем
            if (_selectedInvItem == index)
            {
                SkipSelection();
            }

            int delta = _inventory.Count - (_cellsViewOffset + widthInCells);

            if (_cellsViewOffset > 0 && delta < 0)
            {
                _cellsViewOffset--;
                ModifyScrollRectPosition();
            }

            UpdateContent();
            // NOTE: Скролл изменяется только после Canvas.ForceUpdateCanvases
            Canvas.ForceUpdateCanvases();
            // The content width has changed, so the normalized position may now fall outside 0..1;
            // clamping keeps the scroll inside its range.
            invScrollRect.horizontalNormalizedPosition = Mathf.Clamp01(invScrollRect.horizontalNormalizedPosition);
        }

        #endregion

        #region Action with inventory screen

        protected void OnClickLeftArrow()
        {
            OnClickArrows(-1);
        }

        protected void OnClickRightArrow()
        {
            OnClickArrows(1);
        }

        /// <summary>
        /// Moves the window by offsetDelta cells, one per arrow click. It first returns any picked
        /// item that is already in the inventory, then rebinds the cells, clears the selection and
        /// scrolls. The offset is not clamped here; UpdateArrows hides each arrow at its end of the
        /// row. InternalReturnToInventoryItemOnCursor also calls this with a larger delta.
        /// </summary>
        private void OnClickArrows(int offsetDelta)
        {
            _cellsViewOffset += offsetDelta;

            if (_selectedInvItem != -1)
            {
                ReturnToInventoryItemOnCursor(true);
            }

            UpdateContent();
            SkipSelection();
            ModifyScrollRectPosition();
        }

        /// <summary>
        /// Maps the offset onto the scroll rect's 0..1 range with one step per hidden cell: 8
        /// items, 5 visible and offset 1 give 1 * (1 / 3) ≈ 0.33. With no more items than visible
        /// cells the position is left unchanged, which also keeps the divisor above zero.
        /// </summary>
        private void ModifyScrollRectPosition()
        {
            if (_inventory.Count > widthInCells)
            {
                invScrollRect.horizontalNormalizedPosition = _cellsViewOffset * (1.0f / (_inventory.Count - widthInCells));
            }
        }

        #endregion

        #region Inventory Update

        /// <summary>
        /// Binds inventory items to cells in order from index 0, whatever the offset, because the
        /// visible window is moved by the scroll rect; cells past the last item receive null.
        /// </summary>
        protected virtual void UpdateContent()
        {
            int invCount = _inventory.Count;
            int index = 0;
            foreach (var panelItem in _content.ItemsCollection)
            {
                var invPanel = (PanelInventoryItem) panelItem;
                invPanel.SetInventoryItem(index >= invCount ? null : _inventory[index], _panelInventoryItemEvents);
                index++;
            }

            UpdateArrows();
        }

        /// <summary>
        /// The left arrow shows once the window has moved from the start, and the right arrow while
        /// items remain past the window: offset 0, 5 visible cells and 7 items show only the right
        /// one.
        /// </summary>
        protected virtual void UpdateArrows()
        {
            arrowLeft.gameObject.SetActive(_cellsViewOffset > 0);
            arrowRight.gameObject.SetActive(_cellsViewOffset + widthInCells < _inventory.Count);
        }

        #endregion

        #region Selection

        /// <summary>
        /// Starts the looping glow only for a click pick and only if no glow is running, so a
        /// repeated call leaves the running tween alone. Intensity goes from 0 to 0.5 over 0.3 s,
        /// after a 0.1 s delay, back and forth; the panel is kept so SkipSelection can reset it.
        /// </summary>
        protected virtual void SetSelection(PanelInventoryItem panelItem)
        {
            // Если выборка уже была проведена, к примеру двойным кликом, то эффекта не будет
            if (_selectionEffect == null && HasItemSelectedByClick)
            {
                _selectionEffectPanel = panelItem;

                const float time = 0.3f;
                _selectionEffect = LeanTween.value(panelItem.Image.gameObject, x =>
                {
                    panelItem.Image.HighlightIntensity = x;
                }, 0, 0.5f, time)
                    .setDelay(0.1f)
                    .setLoopPingPong();
            }
        }

        /// <summary>
        /// Clears every trace of a pick: index back to -1, glow reset to zero with its tween
        /// cancelled, caption hidden and the click flag lowered. The item on the cursor is not
        /// touched.
        /// </summary>
        public virtual void SkipSelection()
        {
            // Возвращаем указатель выбранного предмета к начальному положению
            _selectedInvItem = -1;

            // Если свечение выборки активно, то убираем его
            if (_selectionEffect != null)
            {
                _selectionEffectPanel.Image.HighlightIntensity = 0.0f;
                _selectionEffectPanel = null;
                LeanTween.cancel(_selectionEffect.id);
                _selectionEffect = null;
            }

            // Убираем подпись
            SetCaptionText();
            HasItemSelectedByClick = false;
        }

        /// <summary>
        /// True only for picks made by click; a drag pick sets _selectedInvItem but leaves this
        /// false.
        /// </summary>
        public bool HasItemSelectedByClick { get; private set; }

        #endregion

        #region Bind Events

        /// <summary>
        /// Subscribes to the inventory add and remove events and to both arrows, and fills the
        /// shared cell delegates; UnBindEvents undoes each step.
        /// </summary>
        protected virtual void BindEvents()
        {
            IInventoryEvents events = Inventory.Events;
            events.OnAddItem.AddListener(OnAddItem);
            events.OnRemoveItem.AddListener(OnRemoveItem);

            _panelInventoryItemEvents.OnClickEvent = OnClick;
            _panelInventoryItemEvents.OnBeginDragEvent = OnBeginDrag;
            _panelInventoryItemEvents.OnDragEvent = OnDrag;
            _panelInventoryItemEvents.OnEndDragEvent = OnEndDrag;

            arrowLeft.onClick.AddListener(OnClickLeftArrow);
            arrowRight.onClick.AddListener(OnClickRightArrow);
        }

        protected virtual void UnBindEvents()
        {
            IInventoryEvents events = Inventory.Events;
            events.OnAddItem.RemoveListener(OnAddItem);
            events.OnRemoveItem.RemoveListener(OnRemoveItem);

            _panelInventoryItemEvents.OnClickEvent = null;
            _panelInventoryItemEvents.OnBeginDragEvent = null;
            _panelInventoryItemEvents.OnDragEvent = null;
            _panelInventoryItemEvents.OnEndDragEvent = null;

            arrowLeft.onClick.RemoveListener(OnClickLeftArrow);
            arrowRight.onClick.RemoveListener(OnClickRightArrow);
        }

        #endregion

        /// <summary>
        /// Reports click picks only, the same as HasItemSelectedByClick.
        /// </summary>
        public bool HasSelectedInventoryItem
        {
            get { return HasItemSelectedByClick; }
        }

        /// <summary>
        /// Called with the cursor item on a drop outside the scene, before that item is returned.
        /// </summary>
        public Action<IInventoryItem> OnEndDragItemInInventory { get; set; }

        /// <summary>
        /// Optional sound key choosers; returning null falls back to the default key, and returning
        /// an empty string plays nothing.
        /// </summary>
        public Func<IInventoryItem, string> ItemTakeSoundKey { get; set; }

        public Func<IInventoryItem, string> ItemPutSoundKey { get; set; }

        /// <summary>
        /// Moves the caption only while it is shown.
        /// </summary>
        public void SetCaptionTextPosition(Vector2 position)
        {
            if (captionBack.gameObject.activeInHierarchy)
            {
                captionBack.position = position;
            }
        }

        private void CloseTutorial()
        {
            ITutorial tutorial = Tutorial.Instance;
            if (tutorial.Active)
            {
                tutorial.Hide();
            }
        }

        /// <summary>
        /// A click is ignored while the cursor holds an item that was not picked by click. Clicking
        /// the picked cell again returns its item with swapping allowed. Clicking another cell
        /// first returns the previous pick (no swap, with sound), then picks the new one: flag,
        /// glow, caption, take sound and the item placed on the cursor.
        /// </summary>
        private void OnClickInternal(PanelInventoryItem sender, PointerEventData eventData)
        {
            if (_gameCursor.ItemOnCursor != null && !HasItemSelectedByClick)
            {
                return;
            }

            int selItem = _inventory.IndexOf(sender.InventoryItem);
            eventData.Use();

            // Если нажали по выделенному элементу, то инициируем перемещение элемента в курсор
            if (_selectedInvItem != -1 && _selectedInvItem == selItem)
            {
                ReturnToInventoryItemOnCursor(true);
            }
            else // в противном случае выделяем элемент
            {
                // Если предыдущий элемент был выбран, то выбранную ранее ячейку инвентаря
                // устанавливаем в исходное положение, а курсор с предметом в позицию на сцене
                if (_selectedInvItem != -1)
                {
                    InternalReturnToInventoryItemOnCursor(true, false, true);
                }

                _selectedInvItem = selItem;
                HasItemSelectedByClick = true;
                SetSelection(sender);

                if (_selectedInvItem != -1)
                {
                    SetSelection(sender);
                    SetCaptionText(sender.InventoryItem.Description, sender.transform as RectTransform);
                    PlaySound(ItemTakeSoundKey, sender.InventoryItem, SndItemTake);
                    _gameCursor.SetItem(sender.InventoryItem, false);
                }
            }
        }

        /// <summary>
        /// Resolves the key through the optional chooser; a null chooser or a null result falls
        /// back to defaultSound.
        /// </summary>
        private static void PlaySound(Func<IInventoryItem, string> sndAction, IInventoryItem item, string defaultSound)
        {
            string sndKey = sndAction == null ? null : sndAction(item);
            if (sndKey == string.Empty)
            { 
                // Explicitly canceled
                return;
            }

            SoundPlayer.Instance.Play(sndKey ?? defaultSound);
        }

        /// <summary>
        /// With no text or no cell the caption is hidden, which is how the parameterless calls
        /// clear it. The LeftHand option mirrors the layout: pivot x 0, left-aligned text and a
        /// position shifted by cellSize.x, instead of pivot x 1 and right-aligned text at the cell
        /// position.
        /// </summary>
        private void SetCaptionText(string text = null, RectTransform cellTransform = null)
        {
            if (string.IsNullOrEmpty(text) || !cellTransform)
            {
                captionBack.gameObject.SetActive(false);
                return;
            }

            bool leftHand = GameOptions.Instance.LeftHand;
            captionText.alignment = !leftHand ? TextAnchor.MiddleRight : TextAnchor.MiddleLeft;
            var pivot = captionBack.pivot;
            pivot.x = !leftHand ? 1.0f : 0.0f;
            captionBack.pivot = pivot;

            var captionRect = captionText.rectTransform;
            captionBack.gameObject.SetActive(true);
            var position = (Vector2)cellTransform.position;
            if (leftHand)
            {
                position.x += cellSize.x;
            }

            captionBack.position = position;

            captionText.text = text;
            // The width follows the text: preferredWidth 120 with a text rect sizeDelta.x of -20
            // gives 120 - (-20) = 140, so the inset of the text inside the back is added.
            captionBack.sizeDelta = new Vector2(captionText.preferredWidth - captionRect.sizeDelta.x, captionBack.sizeDelta.y);
        }

        /// <summary>
        /// Puts the cursor item back; the cursor must hold an item, since its Name is read at once.
        /// An item already in the inventory (matched by name) is swapped with the item under the
        /// pointer when allowExchange is set and such an item is found; otherwise its cell is
        /// rebound in place. A new item, unless onlyItemsFromInventory is set, is inserted before
        /// the item under the pointer, or appended with the view scrolled to the end. In any other
        /// case the item stays on the cursor.
        /// </summary>
        private void InternalReturnToInventoryItemOnCursor(bool onlyItemsFromInventory, bool allowExchange, bool playReturnSound)
        {
            IInventoryItem invItemCursor = _gameCursor.ItemOnCursor;
            string itemName = invItemCursor.Name;

            // Shared ending for both accepted paths: optional put sound, selection cleared, cursor
            // item deactivated and taken off the cursor.
            Action invAction = () =>
            {
                if (playReturnSound)
                {
                    PlaySound(ItemPutSoundKey, invItemCursor, SndItemPut);
                }
                SkipSelection();
                invItemCursor.Active = false;
                _gameCursor.RemoveItem();
            };

            // Если элемент уже был в инвентаре
            if (_inventory.HasItem(itemName))
            {
                var otherInvItem = !allowExchange ? null : GetItemUnderCursor();

                if (otherInvItem == null)
                {
                    foreach (var panelItem in _content.ItemsCollection)
                    {
                        var invPanel = (PanelInventoryItem) panelItem;
                        // A case-insensitive name match finds the cell showing this item;
                        // regenerating its keys and rebinding refresh that one cell and leave the
                        // others alone.
                        if (!string.Equals(invPanel.InventoryItem.Name, itemName, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        invPanel.InventoryItem.GenerateResourceKeys();
                        invPanel.SetInventoryItem(invPanel.InventoryItem, _panelInventoryItemEvents);
                        break;
                    }
                }
                else
                {
                    // Swap by name; every cell is then rebound because two positions changed.
                    _inventory.Exchange(itemName, otherInvItem.Name);
                    _inventory[itemName].GenerateResourceKeys();
                    UpdateContent();
                }
                invAction();
            }
            else if (!onlyItemsFromInventory)
            {
                var otherInvItem = GetItemUnderCursor();
                if (otherInvItem == null)
                {
                    _inventory.Add(invItemCursor.Name, false);
                    // Scrolls so the appended item is visible: 7 items with 5 visible cells give
                    // delta 2, and from offset 0 OnClickArrows(2) moves the window to offset 2,
                    // the last one.
                    int delta = _inventory.Count - widthInCells;
                    if (delta > 0)
                    {
                        int offset = delta - _cellsViewOffset;
                        Canvas.ForceUpdateCanvases();
                        // NOTE: Скролл изменяется только после Canvas.ForceUpdateCanvases
                        OnClickArrows(offset);
                    }
                }
                else
                {
                    // Inserts at the index of the item under the pointer, which places the new
                    // item before it.
                    _inventory.Insert(_inventory.IndexOf(otherInvItem), invItemCursor.Name);
                }
                invAction();
            }
        }
    }
}
