/*
 * Runs the main map button bar. Awake registers the panel as the shared instance and connects its
 * buttons to handlers that open windows or call Lua functions of the current chapter. The static
 * methods show or hide the bar and switch between the paintings and collections buttons, so they
 * need Awake to have run first. While enabled, the panel keeps the fortune wheel notification in
 * step and listens for a named free-spin event, which it drops again on disable.
 */
using System;
using Game.Windows;
using ObleNia.Chapters;
using ObleNia.Social;
using ObleNia.UI;
using ObleNia.Windows;
using UnityEngine;
using UnityEngine.Events;

namespace Game.UI
{
    public class MapPanel : MonoBehaviour, IInputEventsBlocker
    {
        public static MapPanel Instance { get; private set; }

        [SerializeField] protected UiInputEventsBlocker uiInputEventsBlocker;
        [SerializeField] protected GartevikButton btnTasks; // кнопка выбора задания
        [SerializeField] protected GartevikButton btnPaintings; // кнопка выбора картины
        [SerializeField] protected GartevikButton btnCollections; // кнопка выбора коллекции
        [SerializeField] protected GartevikButton btnShop; // кнопка покупки кристаллов
        [SerializeField] protected GartevikButton btnOptions; // кнопка открытия настроек
        [SerializeField] protected GartevikButton btnFriends;
        [SerializeField] protected GartevikButton btnWheel;
        [SerializeField] protected GartevikButton btnFacebook;

        [SerializeField] protected GameObject paintingsNotify; // нотификатор новой картины
        [SerializeField] protected GameObject wheelNotify; // нотификатор бесплатного спина
        #region Unity callbacks

        protected void Awake()
        {
            // A second instance only logs here; it still replaces Instance below.
            if (Instance != null)
            {
                Debug.LogError("Only one instance of MapPanel allowed!", gameObject);
            }

            Instance = this;

            // Listeners are added once in Awake and never removed in this class, so they stay for
            // the object's whole life.
            btnTasks.onClick.AddListener(OpenTasks);
            btnPaintings.onClick.AddListener(OpenPaintings);
            btnCollections.onClick.AddListener(OpenCollections);
            btnShop.onClick.AddListener(OpenShop);
            btnOptions.onClick.AddListener(OpenOptions);
            btnFacebook.onClick.AddListener(OpenFacebookLoginDialog);
            btnWheel.onClick.AddListener(OpenFortuneWheel);
        }

        protected void Start()
        {
            // The new-painting marker starts hidden; showing it is left to callers of
            // SetPaintingsNotification.
            SetPaintingsNotification(false);
        }

        /// <summary>
        /// When turning on this component - update the social login button,
        /// the fortune wheel notification and listen for free spin events.
        /// </summary>
        protected void OnEnable()
        {
            // Shown only when the service is available and the player is not logged in yet.
            SetVisibleFacebookButton(ObleNia.Social.Facebook.IsAvailable && !ObleNia.Social.Facebook.IsLogged);

            WinFortuneWheel.ProcessingFortuneWheelNotification(Instance.wheelNotify);
            // Registered under a name so that OnDisable can remove it with the same key; the
            // handler ignores its int argument and only shows the wheel notification.
            HandlersHolder.Instance.AddHandler("FortuneWheelFreeButtonListenerEvent", (Action<int>)delegate(int v)
            {
                Instance.wheelNotify.SetActive(true);
            });
        }

        protected void OnDisable()
        {
            HandlersHolder.Instance.RemoveHandler("FortuneWheelFreeButtonListenerEvent");
        }

        #endregion

        #region Public Methods

        public static void Show()
        {
            Instance.gameObject.SetActive(true);
        }

        public static void Hide()
        {
            Instance.gameObject.SetActive(false);
        }

        /// <summary>
        /// Normal mode shows the paintings button and hides the collections one; SetEndlessMode
        /// does the reverse.
        /// </summary>
        public static void SetNormalMode()
        {
            Instance.btnPaintings.gameObject.SetActive(true);
            Instance.btnCollections.gameObject.SetActive(false);
        }

        public static void SetEndlessMode()
        {
            Instance.btnPaintings.gameObject.SetActive(false);
            Instance.btnCollections.gameObject.SetActive(true);
        }

        public static void SetVisibleFacebookButton(bool flag)
        {
            Instance.btnFacebook.gameObject.SetActive(flag);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Task selection button press handler.
        /// </summary>
        private void OpenTasks()
        {
            WindowsManager.Instance.OpenWindow<WinChapterTasks>(out var win);
        }

        /// <summary>
        /// Image selection button press handler.
        /// </summary>
        private void OpenPaintings()
        {
            SetPaintingsNotification(false);
            // Clears the stored global flag as well as the marker, so the saved value matches the
            // hidden marker.
            DataAccess.Instance.GlobalValueSet("paintings_notification", false);
            WindowsManager.Instance.OpenWindow<WinPaintings>(out var win);
        }

        /// <summary>
        /// Collection selection button press handler.
        /// </summary>
        private void OpenCollections()
        {
            WindowsManager.Instance.OpenWindow<WinCollections>(out var win);
        }

        private void OpenShop()
        {
            WindowsManager.Instance.OpenWindow<WinBank>(out var win);
        }

        private void OpenOptions()
        {
            WindowsManager.Instance.OpenWindow<WinOptions>(out var win);
        }

        /// <summary>
        /// Set notify visibility of the new picture in WinPaintings (closet).
        /// </summary>
        public void SetPaintingsNotification(bool yesNo)
        {
            paintingsNotify.gameObject.SetActive(yesNo);
        }
        #endregion
        /// <summary>
        /// Forwards to the serialized blocker, which is what callers of IInputEventsBlocker toggle.
        /// </summary>
        public bool EventsEnabled {
            get { return uiInputEventsBlocker.EventsEnabled; }
            set { uiInputEventsBlocker.EventsEnabled = value; }
        }

        /// <summary>
        /// Does nothing without a current chapter; otherwise the Lua login dialog receives a
        /// callback that hides the login button.
        /// </summary>
        private void OpenFacebookLoginDialog()
        {
            var chapter = ChaptersManager.Instance.CurChapter;
            if (chapter == null)
            {
                return;
            }

            Action hideButton = () => SetVisibleFacebookButton(false);
            chapter.LuaHelper.CallFunction("facebook.ShowLoginDialog"
                , hideButton);
        }

        public void OpenFortuneWheel()
        {
            var chapter = ChaptersManager.Instance.CurChapter;
            if (chapter == null)
            {
                return;
            }
            
            // The wheel notification object is passed to the Lua helper together with the call.
            chapter.LuaHelper.CallFunction("helpers.ShowFortuneWheel", wheelNotify);
        }
    }
}
