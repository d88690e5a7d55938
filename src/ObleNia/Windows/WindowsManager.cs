/*
 * Keeps a singleton stack of UI windows on one canvas, created from prefabs looked up by type
 * name, with a shared back panel behind the topmost normal window. OpenWindowInternal gives each
 * window a new id, allows one open window per name, moves the back panel under the new normal
 * window and makes the previous top window non-interactive. A popup is always the last entry and
 * leaves the window beneath it interactive. CloseWindow(int) reverses these steps, then runs the
 * window's close callback and raises the name and type events. OnGUI combines pointer down, drag
 * and up with the window id reported by pointer enter/exit callbacks to close popups or
 * back-click-closable windows when the user taps outside them.
 */
using System;
using System.Collections.Generic;
using ObleNia.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Game;

namespace ObleNia.Windows
{
    public class WindowsManager : MonoBehaviour
    {
        private class CloseWindowByTypeEvent : UnityEvent<Type> { }

        private class CloseWindowByNameEvent : UnityEvent<string> { }

        /// <summary>
        ///     Экземпляр синглетона (один и только один экземпляр класса)
        /// </summary>
        public static WindowsManager Instance { get; private set; }

        /// <summary>
        /// Raised after a window is destroyed and removed, with its runtime type;
        /// OnCloseWindowByNameEvent gets its window name.
        /// </summary>
        public UnityEvent<Type> OnCloseWindowByTypeEvent { get; private set; }

        public UnityEvent<string> OnCloseWindowByNameEvent { get; private set; }

        [SerializeField]
        protected RectTransform canvasGameObject;
        [SerializeField]
        protected GameObject backPanel;
        [SerializeField]
        protected WindowsPrefabsContainer winContainer;

        public Vector2 CanvasSize { get { return canvasGameObject.sizeDelta; } }

        public RectTransform CanvasRectTransform { get { return canvasGameObject; } }

        /// <summary>
        /// One entry per open window. name is the prefab type name used for lookup and for the
        /// duplicate check.
        /// </summary>
        private struct WinData
        {
            public int id;
            public string name;
            public WinBase obj;
        }

        /// <summary>
        /// Ordered from oldest to newest. The last entry is the top window; when _lastWinIsPopUp is
        /// set, that entry is the popup.
        /// </summary>
        private readonly List<WinData> _openedWinList = new List<WinData>(8);

        /// <summary>
        /// Incremented before each open, so the first window gets id 1 and ids are not reused
        /// within a session. Because of that, the -1 and 0 values compared in OnGUI never match a
        /// listed window.
        /// </summary>
        private int _autoWindowId;
        private bool _lastWinIsPopUp;

        /// <summary>
        /// Cleared by any open. Set again only when the last window closes or DestroyAllWindows
        /// runs, so while it is false the list is non-empty.
        /// </summary>
        private bool _noActiveWindows = true;
        
        /// <summary>
        /// Precondition: the list is not empty; otherwise indexing at -1 throws.
        /// </summary>
        private int LastWindowId
        {
            get { return _openedWinList[_openedWinList.Count - 1].id; }
        }

        private GartevikImage _backImage;
        private Color _backDefColor;

        /// <summary>
        /// A second instance logs an error but still replaces Instance. The back panel starts
        /// hidden, and its default color is saved so a later first open can undo SetBackAlpha.
        /// </summary>
        protected void Awake()
        {
            if (Instance != null)
            {
                Debug.LogError("Only one instance of WindowsManager allowed!", gameObject);
            }
            Instance = this;

            backPanel.SetActive(false);
            _backImage = backPanel.GetComponent<GartevikImage>();
            _backDefColor = _backImage.color;

            backPanel.GetComponent<BackPanel>().onPtrEnterExit = OnPointerEnterWindow;

            OnCloseWindowByTypeEvent = new CloseWindowByTypeEvent();
            OnCloseWindowByNameEvent = new CloseWindowByNameEvent();
        }

        public Vector2 ScreenToCanvasPoint(Vector2 pos)
        {
            // Scales by the canvas-to-screen ratio and truncates: on a 1920x1080 screen with a
            // 1280x720 canvas, (960,540) becomes (640,360).
            return new Vector2((int) ((pos.x / Screen.width) * CanvasSize.x), (int) ((pos.y / Screen.height) * CanvasSize.y));
        }

        #region Open/Close

        /// <summary>
        /// The window name is the type's simple name, so it must match the prefab key in
        /// winContainer. windowObj is null when the open fails.
        /// </summary>
        public void OpenWindow<T>(out T windowObj, params object[] args) where T : WinBase
        {
            windowObj = (T) OpenWindowInternal(typeof(T).Name, false, args);
        }

        public WinBase OpenWindowLua(string winName, params object[] args)
        {
            return OpenWindowInternal(winName, false, args);
        }

        /// <summary>
        /// Same as OpenWindow, but the window is opened as a popup.
        /// </summary>
        public void OpenWindowPopUp<T>(out T windowObj, params object[] args) where T : WinBase
        {
            windowObj = (T)OpenWindowInternal(typeof(T).Name, true, args);
        }

        public WinBase OpenWindowPopUpLua(string winName, params object[] args)
        {
            return OpenWindowInternal(winName, true, args);
        }

        public void CloseWindow<T>()
            where T : WinBase
        {
            CloseWindow(typeof(T).Name);
        }

        /// <summary>
        /// Does nothing when no window with this name is open.
        /// </summary>
        public void CloseWindow(string winName)
        {
            int winId;
            if (!IsWindowOpened(winName, out winId))
            {
                return;
            }
            CloseWindow(winId);
        }

        private WinBase OpenWindowInternal(string winName, bool popup, params object[] args) 
        {
            // Opening anything first closes an open popup, which keeps at most one popup, always
            // at the end of the list.
            if (_lastWinIsPopUp)
            {
                CloseWindow(LastWindowId);
            }

            WinBase winPrefab;
            if (!winContainer.TryGetByType(winName, out winPrefab))
            {
                Debug.LogErrorFormat("WindowsManager: There is no such window's type: '{0}'!", winName);
                return null;
            } 
            
            // A window with the same name already open makes this call fail; the existing window
            // is left untouched.
            if (IsWindowOpened(winName))
            {
                Debug.LogErrorFormat("WindowsManager: Window '{0}' already opened!", winName);
                return null;
            }

            _autoWindowId++;

            WinBase winObj = Instantiate(winPrefab);
            // Passing false keeps the prefab's local layout. The window becomes the last child of
            // the canvas, so it draws on top.
            winObj.transform.SetParent(canvasGameObject, false);
            winObj.onPtrEnterExit = OnPointerEnterWindow;
            
            int winCount = _openedWinList.Count;
            // A popup does not move the back panel or disable the window beneath it; taps outside
            // a popup are handled in OnGUI.
            if (popup)
            {       
                _lastWinIsPopUp = true;
            }
            else
            {
                // This block runs only when nothing is open: multitouch is disabled, the back
                // color is reset to its default, the panel is shown and the scene is pushed to
                // lost focus.
                if (_noActiveWindows)
                {
                    Input.multiTouchEnabled = false;
                    _backImage.color = _backDefColor;
                    backPanel.SetActive(true);
                    ScenesManager.Instance.PushToLostFocus();
                }
                // если все окна закрыты и открывается обычное окно - включаем фоновую панель
                // располагаем фоновую панель под только что открытым окном 
                backPanel.transform.SetSiblingIndex(winObj.transform.GetSiblingIndex() - 1);
                // winCount is read after any popup was closed above, so the entry disabled here is
                // a normal window.
                if (winCount > 0)
                {
                    var data = _openedWinList[winCount - 1];
                    data.obj.Interactive = false;
                }
            }

            _noActiveWindows = false;
            // The window is initialized with its id, the close method and the caller's args before
            // it is added to the list.
            winObj.InitBase(_autoWindowId, CloseWindow, args); 
            _openedWinList.Add(new WinData {id = _autoWindowId, name = winName, obj = winObj}); // пополняем список открытых окон

            return winObj;
        }

        /// <summary>
        /// Precondition: windowId is in the list; otherwise the index is -1 and the lookup throws.
        /// The callback and type are captured before the window object is destroyed.
        /// </summary>
        private void CloseWindow(int windowId)
        {
            int winIndex = GetWindowIndexInList(windowId);
            
            var info = _openedWinList[winIndex]; // получаем закрываемое окно 
            var winObj = info.obj;
            var winName = info.name;
            var closeType = winObj.GetType();
            Action onCloseWindow = winObj.onCloseWindow;                

            winObj.OnClose();                // вызываем его пользовательский метод OnClose
            // DestroyImmediate removes the window from the hierarchy right away, so the sibling
            // indices used below already exclude it.
            DestroyImmediate(winObj.gameObject);      // и сносим его со сцены

            _openedWinList.RemoveAt(winIndex);  // и удаляем его из списка открытых окон
            if (_openedWinList.Count == 0) // если был закрыт последний окно - отключаем фоновую панель
            {
                if(backPanel.activeSelf)
                {
                    Input.multiTouchEnabled = true;
                    backPanel.SetActive(false);
                    InputSystem.InputManager.Instance.ResetInput();
                    ScenesManager.Instance.PopFromLostFocus();
                }

                _noActiveWindows = true;
            }
            else if (winIndex > 0 && winIndex == _openedWinList.Count - (_lastWinIsPopUp ? 1 : 0)) // если на сцене остались ещё окна и закрыт был не pop-up то
            {                                                                // делаем верхнее окно активным
                // With [A,B], closing B gives winIndex 1 and Count 1, so A is re-enabled. With
                // [A,P] where P is a popup, closing P compares 1 with 0 and leaves A alone, since
                // the popup never disabled it. SetSiblingIndex at A's index pushes A up one place,
                // so the panel lands directly below A.
                var data = _openedWinList[winIndex - 1];
                var winUpObj = data.obj;
                winUpObj.Interactive = true;
                backPanel.transform.SetSiblingIndex(winUpObj.transform.GetSiblingIndex());// и располагаем фоновую панель под этим окном
            }
            // The popup, if any, is always the last entry, so only closing the last entry clears the flag.
            if (winIndex == _openedWinList.Count)
            {
                _lastWinIsPopUp = false;
            }

            // The callback and events run last, once the list and panel are consistent, so
            // handlers can open or query windows.
            if (onCloseWindow != null)
            {
                onCloseWindow();
            }
            OnCloseWindowByNameEvent.Invoke(winName);
            OnCloseWindowByTypeEvent.Invoke(closeType);
        }

        /// <summary>
        /// Searches from the newest entry and returns -1 when the id is not found.
        /// </summary>
        private int GetWindowIndexInList(int windowId)
        {
            for (int i = _openedWinList.Count - 1; i >= 0; i--)
            {
                if (windowId == _openedWinList[i].id)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Unlike CloseWindow, this path runs OnForceDestroy instead of OnClose, runs no close
        /// callbacks and raises no close events. Destroy here is deferred to the end of the frame.
        /// </summary>
        public void DestroyAllWindows()
        {
            if (_noActiveWindows)
            {
                return;
            }

            foreach (var data in _openedWinList)
            {
                data.obj.OnForceDestroy();        
                Destroy(data.obj.gameObject);          
            }

            _openedWinList.Clear();
            _noActiveWindows = true;
            _lastWinIsPopUp = false;
            // The panel is active only if a normal window was open, so the scene focus is popped
            // only if it was pushed.
            if (backPanel.activeSelf)
            {
                ScenesManager.Instance.PopFromLostFocus();
            }
            backPanel.SetActive(false);
        }
        #endregion   
        #region Query

        /// <summary>
        /// Two or more windows count as modal. A single window counts as modal unless it is a popup
        /// that closes on a back click: for one normal window HasModalPopup returns true.
        /// </summary>
        public bool IsModalWindowOpened()
        {
            int count = _openedWinList.Count;

            if (count == 0)
            {
                return false;
            }
            if (count == 1) 
            {
                return HasModalPopup();
            }
            return true;
        }

        /// <summary>
        /// Проверка открыто ли окно данного типа
        /// </summary>
        public bool IsWindowOpened<T>() where T : WinBase
        { 
            // Compares the exact runtime type, so windows of a derived type do not match.
            for (int i = _openedWinList.Count - 1; i >= 0; i--)
            {
                if (typeof(T) == _openedWinList[i].obj.GetType())
                {
                    return true;
                }
            }
            return false;
        }
        
        public bool IsWindowOpened(string winName)
        {
            int winId;
            return IsWindowOpened(winName, out winId); 
        }
        
        /// <summary>
        /// Reports the id of the newest entry with this name, or -1 when there is none.
        /// </summary>
        private bool IsWindowOpened(string winName, out int winId)
        {
            winId = -1;
            for (int i = _openedWinList.Count - 1; i >= 0; i--)
            {
                if (winName == _openedWinList[i].name)
                {
                    winId = _openedWinList[i].id;
                    return true;
                }
            }
            return false;
        }

        #endregion  

        /// <summary>
        /// Keeps the RGB of the default color: alpha 128 gives 128/255, about 0.50. The next first
        /// open of a normal window restores the default.
        /// </summary>
        public void SetBackAlpha(byte alpha)
        {
            var c = _backDefColor;
            c.a = alpha / 255.0f;
            _backImage.color = c;
        }

        /// <summary>
        /// _flagPointerDown means a press was seen and no drag has followed yet. _flagPointerDownEx
        /// means the press is still waiting for its first real window id from OnPointerEnterWindow.
        /// </summary>
        private bool _flagPointerDown;
        private bool _flagPointerDownEx;
        private bool _flagDrag;
        /// <summary>
        /// The last id reported by pointer enter/exit callbacks; -1 means none.
        /// </summary>
        private int _pointedWindowId = -1;
        private int _winIdOnPointerDown;

        protected void OnGUI()
        {            
            // Pointer handling is skipped while nothing is open or the current event system is
            // disabled.
            if (_noActiveWindows || !AppGlobal.CurrentEventSystem.enabled)
            {
                return;
            }

            switch (Event.current.type)
            {
                case EventType.MouseDown:
                    _winIdOnPointerDown = _pointedWindowId;
                    _flagPointerDown = true;
                    _flagPointerDownEx = true;
                    break;
                case EventType.MouseUp:
                    // A release acts only after a press or drag that this method tracked.
                    if (!_flagPointerDown && !_flagDrag)
                    {
                        return;
                    }
                    _flagPointerDown = false;
                    _flagPointerDownEx = false;
                    _flagDrag = false;
                    // The pointer was over no window (-1), or over id 0 at both press and release.
                    // Neither value belongs to a listed window.
                    if (_pointedWindowId == -1 || (_pointedWindowId == 0 && _winIdOnPointerDown == 0))
                    {
                        // A closable popup is closed and the window that is then on top closes as
                        // well if it allows closing by a back click.
                        if (_lastWinIsPopUp)
                        {
                            if (CanClosePopup())
                            {
                                CloseWindow(LastWindowId);

                                int winCount = _openedWinList.Count;
                                if (winCount > 0 && _openedWinList[winCount - 1].obj.IsBackClickClose)
                                {
                                    CloseWindow(_openedWinList[winCount - 1].id);
                                }
                            }
                        }
                        else if (_openedWinList[_openedWinList.Count - 1].obj.IsBackClickClose)
                        {
                            // With no popup, only the top window closes, and only if it allows
                            // closing by a back click.
                            CloseWindow(LastWindowId);
                        }
                    }
                    else if (_pointedWindowId != LastWindowId)
                    {
                       // Released over a window other than the top one: a closable popup is
                       // closed. Without a popup CanClosePopup returns false, so normal windows
                       // stay open.
                       if (CanClosePopup())
                       {
                            CloseWindow(LastWindowId);
                       }
                    }
                    break;
                case EventType.MouseDrag:
                    // Only the first drag after a press is handled; later drag events return here.
                    if (!(_flagPointerDown && !_flagDrag))
                    {
                        return;
                    }
                    _flagPointerDown = false;
                    _flagPointerDownEx = false;
                    _flagDrag = true;
                    if (_pointedWindowId == -1)
                    {
                        return;
                    }
                    // A drag that started over a window other than the top one closes a closable
                    // popup.
                    if (_winIdOnPointerDown != LastWindowId)
                    {
                        if (CanClosePopup())
                        {
                            CloseWindow(LastWindowId);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns false when there is no popup; otherwise returns whether the top popup closes on
        /// a back click.
        /// </summary>
        private bool CanClosePopup() 
        {
            if(_lastWinIsPopUp)
            {
                var winInd = GetWindowIndexInList(LastWindowId);
                var win = _openedWinList[winInd].obj;
                return win.IsBackClickClose;
            }
            
            return false;
        }

        private bool HasModalPopup()
        {
            if (_lastWinIsPopUp)
            {
                var winInd = GetWindowIndexInList(LastWindowId);
                var win = _openedWinList[winInd].obj;
                return !win.IsBackClickClose;
            }

            // Reached only when _lastWinIsPopUp is false, so this returns true.
            return !_lastWinIsPopUp;
        }

        /// <summary>
        /// Called by windows and the back panel. The first non -1 id after a press replaces the id
        /// recorded at MouseDown, so a press reported before the enter callback still resolves to
        /// the right window.
        /// </summary>
        private void OnPointerEnterWindow(int winId)
        {
            _pointedWindowId = winId;
            if (_flagPointerDownEx && winId != -1)
            {
                _winIdOnPointerDown = _pointedWindowId;
                _flagPointerDownEx = false;
            }
        }
    }
}
