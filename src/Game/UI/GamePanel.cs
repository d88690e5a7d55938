/*
 * Controls the single in-game task panel, switching between HO, HO-with-inventory, puzzle and tip
 * layouts. It does this by toggling the inventory view, the HO panel, the text and shapes
 * contents, the tip content and the hint, multi-hint and help buttons. State holds those eight
 * visibility flags, so a caller can save them with GetState and restore them with SetState. The
 * panel also shows one personage sprite at a time, chosen through the current chapter's outfit
 * mapping, and reports comment anchor positions for it in canvas coordinates. The hint buttons
 * call Lua functions on the current location scene, and the help button opens a hint window with a
 * localized description. Awake must have run before the static Show and Hide or any other use of
 * Instance.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;
using System;

using ObleNia;
using ObleNia.Chapters;
using ObleNia.Scene;
using ObleNia.Scene.HO;
using ObleNia.TaskSystem;
using ObleNia.UI;
using ObleNia.Windows;

using Game.Scene;
using Game.Helpers;
using Game.Windows;

namespace Game.UI
{
    public class GamePanel : TaskPanelAbstract, IInputEventsBlocker
    {
        /// <summary>
        /// Immutable snapshot of the panel's visibility flags. The private setters mean values come
        /// only from the constructor.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 1)]
        public struct State
        {
            public State(bool inventoryView, bool contentTip, bool hoPanel, bool textContent, bool shapesContent, bool btnHint, bool btnMultiHint, bool btnHelp)
                : this()
            {
                this.InventoryView = inventoryView;
                this.ContentTip    = contentTip;
                this.HOPanel       = hoPanel;
                this.TextContent   = textContent;
                this.ShapesContent = shapesContent;
                this.BtnHint       = btnHint;
                this.BtnMultiHint  = btnMultiHint;
                this.BtnHelp       = btnHelp;
            }
            public bool InventoryView   { get; private set; }
            public bool ContentTip      { get; private set; }
            public bool HOPanel         { get; private set; }
            public bool TextContent     { get; private set; }
            public bool ShapesContent   { get; private set; }
            public bool BtnHint         { get; private set; }
            public bool BtnMultiHint    { get; private set; }
            public bool BtnHelp         { get; private set; }
        }

        /// <summary>
        /// Set in Awake. A second GamePanel logs an error but still takes over this reference.
        /// </summary>
        public static GamePanel Instance { get; private set; }

        [SerializeField]
        protected UiInputEventsBlocker          uiInputEventsBlocker;
        [SerializeField]
        protected PanelItemsPrefabsContainer    itemsPrefabsCollection;

        [SerializeField]
        protected GameObject        hoPanel;
        [SerializeField]
        protected PanelContentAbstract  textContent;
        [SerializeField]
        protected PanelContentAbstract  shapesContent;
        [SerializeField]
        protected PanelContentAbstract  contentTip;

        [SerializeField]    // То что будет изменяться в процессе выполнения ani_comments_show анимации
        protected SingleSpriteLoaderHelper[]    personages;
        [SerializeField]    // То что будет изменяться в процессе выполнения ani_comments_show анимации
        protected RectTransform[]               persCommentPosList;

        [SerializeField]
        protected Text  tipText;
        [SerializeField]
        protected Text  hoCounterText;
        [SerializeField]
        protected Text[] hoItemsText;
        [SerializeField]
        protected GartevikTextButton   btnHint;
        [SerializeField]
        protected GartevikTextButton   btnMultiHint;
        [SerializeField]
        protected GartevikButton   btnHelp;

        #region Internal vars
        private RectTransform   _canvasRt;
        /// <summary>
        /// Keys are the anchor parent's name followed by the anchor's own name, compared
        /// case-insensitively. GetCommentPosition rebuilds the same key from the current
        /// personage's name and the requested name.
        /// </summary>
        protected Dictionary<string, RectTransform> commentPosList = new Dictionary<string, RectTransform>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Keyed by each personage's SpriteName, ignoring case.
        /// </summary>
        private readonly Dictionary<string, SingleSpriteLoaderHelper> _persList = new Dictionary<string, SingleSpriteLoaderHelper>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The personage currently shown, or null when none is.
        /// </summary>
        protected SingleSpriteLoaderHelper  curPersObj;
        IInventoryView  _inventoryView;
        #endregion

        #region Overrides
        protected override void Awake()
        {
            base.Awake();

            // All initializations
            if (Instance != null) {
                Debug.LogError("Only one instance of GamePanel allowed!", gameObject);
            }
            Instance = this;

            // Uses the first Canvas found on this object or its children, and comment positions
            // are measured in its space.
            _canvasRt = GetComponentInChildren<Canvas>().transform as RectTransform;
            _inventoryView = GetComponent<IInventoryView>();

            // Personage(s) related
            for (int i = 0; i < personages.Length; i++) {
                // Dictionary.Add throws an ArgumentException if two personages share a SpriteName,
                // ignoring case.
                _persList.Add(personages[i].SpriteName, personages[i]);
            }
            // Every personage starts hidden and unloaded until SetPersonage picks one.
            HideAllPers();

            for (int i = 0; i < persCommentPosList.Length; i++) {
                var commentPos = persCommentPosList[i];
                // Example: an anchor "Top" under an object "PersA" gets the key "PersATop". A
                // duplicate key throws, as above.
                string key = commentPos.parent.name + commentPos.name;
                commentPosList.Add(key, commentPos);
            }

            // HintsButton
            btnHint.onClick.AddListener(UseHint);
            btnMultiHint.onClick.AddListener(UseMultiHint);
            // HelpButton
            btnHelp.onClick.AddListener(ShowHelp);
        }

        protected void OnEnable()
        {
            // На случай проблем ВО ВРЕМЯ инициализации глав
            if (!ChaptersManager.Instance.IsChapterLoaded)
                return;

            UpdateHints();
            UpdateMultiHints();
        }

        public override IPanelItem GetItemPrefab(string prefabName)
        {
            PanelItemAbstract panelItem;
            itemsPrefabsCollection.TryGetByName(prefabName, out panelItem);
            return panelItem;
        }
        #endregion

        public State GetState()
        {
            // Reads exactly the objects SetState writes, so a saved State restores these eight
            // flags and nothing else.
            return new State(
                inventoryView: _inventoryView.Active,
                contentTip: contentTip.Active,
                hoPanel: hoPanel.activeSelf,
                textContent: textContent.Active,
                shapesContent: shapesContent.Active,
                btnHint: btnHint.gameObject.activeSelf,
                btnMultiHint: btnMultiHint.gameObject.activeSelf,
                btnHelp: btnHelp.gameObject.activeSelf);
        }

        public void SetState(State state)
        {
            // LockButtons is not called here, so the hint buttons keep whatever enabled state they
            // had.
            _inventoryView.Active = state.InventoryView;
            contentTip.Active     = state.ContentTip;
            hoPanel.SetActive(state.HOPanel);
            textContent.Active    = state.TextContent;
            shapesContent.Active  = state.ShapesContent;
            btnHint.gameObject.SetActive(state.BtnHint);
            btnMultiHint.gameObject.SetActive(state.BtnMultiHint);
            btnHelp.gameObject.SetActive(state.BtnHelp);
        }
        
        public void SetHoMode(HoPlayMode mode = HoPlayMode.Names)
        {
            // The switch only validates. An unknown mode is logged and then handled like Names
            // below.
            switch(mode)
            {
                case HoPlayMode.Names:
                    break;
                case HoPlayMode.Shapes:
                    break;
                default:
                    Debug.LogErrorFormat("{0}: Mode '{1}' out of range!", GetType(), mode);
                    break;
            }
            _inventoryView.Active = false;
            contentTip.Active = false;

            // Any mode other than Shapes shows the text content, while Shapes shows the shapes
            // content instead.
            bool isText = (mode != HoPlayMode.Shapes);
            hoPanel.SetActive(true);
            textContent.Active = isText;
            shapesContent.Active = !isText;

            btnHint.gameObject.SetActive(true);
            btnMultiHint.gameObject.SetActive(true);
            btnHelp.gameObject.SetActive(false);

            // Each mode setter re-enables the hint buttons, undoing an earlier LockButtons(true).
            LockButtons(false);
        }

        /// <summary>
        /// Shows the inventory and hides the HO panel, but leaves the text and shapes contents as
        /// they were.
        /// </summary>
        public void SetHoInvMode()
        {
            _inventoryView.Active = true;
            contentTip.Active = false;
            hoPanel.SetActive(false);

            btnHint.gameObject.SetActive(true);
            btnMultiHint.gameObject.SetActive(true);
            btnHelp.gameObject.SetActive(false);

            LockButtons(false);
        }

        /// <summary>
        /// Hides both hint buttons and shows help. The buttons are still unlocked, so they work
        /// when a later mode shows them again.
        /// </summary>
        public void SetPuzzleMode()
        {
            hoPanel.SetActive(false);
            contentTip.Active = false;
            _inventoryView.Active = true;

            btnHint.gameObject.SetActive(false);
            btnMultiHint.gameObject.SetActive(false);
            btnHelp.gameObject.SetActive(true);

            LockButtons(false);
        }

        /// <summary>
        /// Disables the button components rather than hiding their objects, so the buttons stay
        /// visible but do not react. The help button is not affected.
        /// </summary>
        public void LockButtons(bool value)
        {
            btnHint.enabled = !value;
            btnMultiHint.enabled = !value;
        }

        public void SetItemsCounter(int itemsFound, int itemsTotal)
        {
            // Fills the localized "IspyTaskInfo" template from the "common" group with the found
            // and total counts.
            hoCounterText.text = LocaleManager.Instance.GetString("common", "IspyTaskInfo").FArgs(itemsFound, itemsTotal);
        }

        /// <summary>
        /// Leaves the hint and help buttons and the text and shapes contents untouched.
        /// </summary>
        public void ShowTip(string text)
        {
            hoPanel.SetActive(false);
            _inventoryView.Active = false;
            contentTip.Active = true;
            tipText.text = text;
        }

        public void UpdateHints()
        {
            // Zero or a negative count shows "+" instead of a number. For example, 0 hints gives
            // "+" and 12 gives the formatted 12.
            btnHint.Text = (Player.Hints <= 0 ? ("+") : (Tools.NumberToString(Player.Hints)));
        }

        public void UpdateMultiHints()
        {
            btnMultiHint.Text = (Player.MultiHints <= 0 ? ("+") : (Tools.NumberToString(Player.MultiHints)));
        }

        public void SetPersonage(string keyName)
        {
            // The previous personage is hidden and unloaded first, so at most one is shown at a
            // time.
            if (curPersObj)
            {
                this.HidePers(curPersObj);
                curPersObj = null;
            }

            // A null or empty key just clears the personage.
            if (string.IsNullOrEmpty(keyName))   
                return;

            // The key goes through the current chapter's outfit mapping, and the result, not
            // keyName, is looked up.
            var name = ChaptersManager.Instance.CurChapter.GetPersonageOutfit(keyName);
            // On a miss TryGetValue sets curPersObj to null, so no personage counts as active
            // afterwards.
            if (!_persList.TryGetValue(name, out curPersObj))
            {
                Debug.LogErrorFormat("{0}: There is no personage(s) with keyName '{1}'!", GetType(), name);
                return;
            }

            curPersObj.gameObject.SetActive(true);
            curPersObj.Load();
        }

        public Vector2 GetCommentPosition(string persName)
        {
            // Needs a personage shown by SetPersonage; otherwise it logs an error and returns
            // zero.
            if(!curPersObj)
            { 
                Debug.LogErrorFormat("{0}: No active personages to get comment's position!", GetType());
                return Utils.vector2Zero;
            }

            RectTransform commentPos;
            // Example: personage "PersA" and persName "Top" look up "PersATop".
            if (!commentPosList.TryGetValue(curPersObj.name+persName, out commentPos))
            {
                Debug.LogErrorFormat("{0}: Can't get comment's position for personage \"{1}\"", GetType(), curPersObj.name+persName);
                return Utils.vector2Zero;
            }

            var canvasPos = _canvasRt.InverseTransformPoint(commentPos.position);
            var canvasRect = _canvasRt.rect;

            // InverseTransformPoint gives a point relative to the canvas pivot, and rect.x and
            // rect.y are the rect's lower-left corner in that space, so subtracting them gives an
            // offset from the lower-left corner. Example: a 1920x1080 canvas with a centered pivot
            // has rect.x -960 and rect.y -540, so an anchor at the pivot returns (960, 540).
            return new Vector2(canvasPos.x-canvasRect.x, canvasPos.y-canvasRect.y);
        }

        protected void HideAllPers()
        {
            foreach (var pers in _persList.Values)
            {
                HidePers(pers);
            }
        }

        protected void HidePers(SingleSpriteLoaderHelper obj)
        {
            // Clears the image, unloads the sprite, then deactivates the object. SetPersonage
            // reverses this with SetActive(true) and Load.
            obj.ResetImage();
            obj.Unload();
            obj.gameObject.SetActive(false);
        }

        protected void UseHint()
        {
            _useHint(false);
        }

        protected void UseMultiHint()
        {
            _useHint(true);
        }

        protected void _useHint(bool multi)
        {
            SceneBase scene = ScenesManager.Instance.CurSceneObject;
            // Only these two scene types get a hint. The call below treats them as LocationScene
            // to reach its Lua helper, using the multi or single hint function.
            if (scene is AbstractHoLocation || scene is GameLocation)
            {
                (scene as LocationScene).LuaHelper.CallFunction(multi ? "extern_UseMultiHint" : "extern_UseHint");
            }
            else
            {
                // Also reached when there is no current scene, which is reported as "null".
                Debug.LogErrorFormat("Couldn't show hint for '{0}' scene!", scene == null ? "null" : (scene).GetType().ToString());
            }
        }

        protected void ShowHelp()
        {
            // as yields null for any scene that is not a LocationScene, and the check below
            // reports that.
            var location = ScenesManager.Instance.CurSceneObject as LocationScene;
            if (location == null)
            {
                Debug.LogErrorFormat("{0}: Help button can be used only when 'LocationScene' is on focus!", GetType());
                return;
            }

            string id;
            // Asks the scene's Lua code for the string id of "puzzle_desc". If that call reports
            // failure, "puzzle_desc" itself is used as the id.
            if (!location.LuaHelper.CallFunction("GetStringResID", out id, "puzzle_desc"))
            {
                id = "puzzle_desc";
            }

            WinHintMG hintWindow;
            // The id is resolved through the location's own locale, not LocaleManager.
            WindowsManager.Instance.OpenWindow(out hintWindow, location.Locale.GetString(id));
        }
        #region Static methods
        /// <summary>
        /// Instance is cast to TaskPanelAbstract to reach the inherited instance Show, which this
        /// static method of the same name hides. Instance must already be set by Awake.
        /// </summary>
        public static void Show()
        {
            ((TaskPanelAbstract)Instance).Show();
        }

        /// <summary>
        /// The same cast reaches the inherited instance Hide.
        /// </summary>
        public static void Hide()
        {
            ((TaskPanelAbstract)Instance).Hide();
        }
        #endregion

        /// <summary>
        /// Implements IInputEventsBlocker by forwarding to the serialized uiInputEventsBlocker,
        /// which holds the actual flag.
        /// </summary>
        public bool EventsEnabled
        {
            get { return uiInputEventsBlocker.EventsEnabled; }
            set { uiInputEventsBlocker.EventsEnabled = value; }
        }
    }
}
