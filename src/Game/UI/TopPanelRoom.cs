/*
 * Top bar of a location scene with options, exit, diamonds and a paid skip button. SetHoMode shows
 * the timer and multiplier panels and hides the skip button. SetPuzzleMode hides those panels,
 * shows the skip button and stores its diamond cost, which SkipPuzzle later charges. The owning
 * scene drives the timer text, multiplier bar and alert flash through the setters, and the static
 * Instance gives access to the single panel.
 */
using Game.Helpers;
using Game.LuaHelper;
using Game.Windows;
using ObleNia;
using ObleNia.Chapters;
using ObleNia.UI;
using ObleNia.Windows;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
    public class TopPanelRoom: MonoBehaviour, IInputEventsBlocker
    {
        [SerializeField] protected UiInputEventsBlocker uiInputEventsBlocker;
        [SerializeField] protected GartevikButton btnOptions;
        [SerializeField] protected GartevikButton btnExit;
        [SerializeField] protected CommonPayButton btnSkip;
        [SerializeField] protected GartevikTextButton btnDiamonds;
        [SerializeField] protected GameObject timePanel;
        [SerializeField] protected GameObject multPanel;
        [SerializeField] protected Image timerFlash;
        [SerializeField] protected Text timerText;
        [SerializeField] protected Slider multBar;
        
        /// <summary>
        /// Set by SetPuzzleMode; SkipPuzzle charges this many diamonds and logs the same amount.
        /// </summary>
        private int _puzzleSkipCost;

        public static TopPanelRoom Instance { get; private set; }

        protected void Awake()
        {
            // A second panel logs an error but still replaces Instance.
            if (Instance != null)
            {
                Debug.LogError("Only one instance of TopPanelRoom allowed!", gameObject);
            }

            Instance = this;
            btnExit.onClick.AddListener(SwitchToMap);
            btnSkip.onClick.AddListener(SkipPuzzle);
            btnOptions.onClick.AddListener(OpenOptions);
            btnDiamonds.onClick.AddListener(OpenBank);
        }

        protected void OnEnable()
        {
            if (!ChaptersManager.Instance.IsChapterLoaded)
            {
                return;
            }

            // Only the diamond count is refreshed on enable, and only once a chapter is loaded.
            UpdateDiamonds();
        }

        private void SwitchToMap()
        {
            Win2BtnDlg win;
            WindowsManager.Instance.OpenWindow(out win);
            win.SetMessageText(LocaleManager.Instance.GetString("common", "exit_to_dashboard"));
            win.onOkButton = () =>
            {
                win.Close();

                // An open closeup is force-closed before switching to the current chapter's map
                // scene.
                if (ScenesManager.Instance.IsCloseup)
                {
                    ScenesManager.Instance.ForceCloseCloseup();
                }

                GameLuaCommon.SwitchLocation(ChaptersManager.Instance.CurChapter.MapSceneName);
            };
        }

        private void SkipPuzzle()
        {
            CurrencyHelper.Pay(CurrencyType.Diamonds, _puzzleSkipCost, result =>
            {
                if (!result) return;

                // Logged as soon as payment succeeds and before the scene check, so it is recorded
                // even when the current scene is not a LocationScene.
                Analytics.Statistics.Instance.EconomyEvent(CurrencyType.Diamonds, -_puzzleSkipCost, "skip_puzzle");

                var locationScene = ScenesManager.Instance.CurSceneObject as LocationScene;                
                if (locationScene == null)
                {
                    Debug.LogError("Current scene must be a 'LocationScene'!");
                    return;
                }

                // The button is hidden first, so it is already gone while the location scene runs
                // Solve.
                HideSkipPuzzleButton();
                locationScene.Solve();
            });
        }

        private static void OpenBank()
        {
            WinBank win;
            WindowsManager.Instance.OpenWindow(out win);
        }

        private static void OpenOptions()
        {
            WinOptions win;
            WindowsManager.Instance.OpenWindow(out win);
        }

        public void SetHoMode()
        {
            timePanel.SetActive(true);
            multPanel.SetActive(true);
            btnSkip.gameObject.SetActive(false);
        }

        public void SetPuzzleMode(int skipCost)
        {
            timePanel.SetActive(false);
            multPanel.SetActive(false);
            btnSkip.gameObject.SetActive(true);
            _puzzleSkipCost = skipCost;
            // The cost is both stored for payment and shown on the button, so the charged and
            // displayed amounts come from the same value.
            btnSkip.SetValue(skipCost);
        }

        public void HideSkipPuzzleButton()
        {
            btnSkip.gameObject.SetActive(false);
        }

        public void UpdateDiamonds()
        {
            btnDiamonds.Text = Game.Helpers.Tools.NumberToString(Player.Diamonds);
        }

        public void SetTimer(float time)
        {
            timerText.text = Tools.TimeToString(time);
        }

        public void SetMultMaximum(float value)
        {
            multBar.maxValue = value;
        }
        
        public void SetMultValue(float value)
        {
            multBar.value = value;
        }

        public void SetTimerAlertAlpha(float value)
        {
            // Unity's Color is a struct, so it is copied, its alpha changed and then assigned
            // back, keeping the flash image's RGB. For example, 0.5 makes it half transparent.
            var color = timerFlash.color;
            color.a = value;
            timerFlash.color = color;
        }

        public static void Show()
        {
            // Needs Instance to be set, which means a live panel.
            Instance.gameObject.SetActive(true);
        }

        public static void Hide()
        {
            Instance.gameObject.SetActive(false);
        }

        public bool EventsEnabled
        {
            get { return uiInputEventsBlocker.EventsEnabled; }
            set { uiInputEventsBlocker.EventsEnabled = value; }
        }

        protected void OnDestroy()
        {
            Instance = null;
        }
    }
}
