/*
 * Top bar of the map screen. It shows XP level, energy with a refill countdown, gold, diamonds and
 * stars read from Player, plus buttons to leave for the case screen, buy energy or open the bank.
 * The single scene instance is reached through the static Instance, which the static Show, Hide
 * and mode methods use. The energy countdown comes from the scheduler's "EnergyTimerEvent": a
 * listener added in Awake writes each tick into the timer label. Periodic ticking runs only while
 * energy is below the cap and the panel is enabled.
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
    public class TopPanelMap: MonoBehaviour, IInputEventsBlocker
    {
        [SerializeField] protected UiInputEventsBlocker uiInputEventsBlocker;
        [SerializeField] protected GartevikButton btnHome;

        [SerializeField] protected GameObject xpPanel;
        [SerializeField] protected Slider xpBar;
        [SerializeField] protected Text xpLevelText;

        [SerializeField] protected GartevikButton btnEnergy;        
        [SerializeField] protected Slider energyBar;
        [SerializeField] protected Text energyText;
        [SerializeField] protected Text energyTimerText;

        [SerializeField] protected GartevikTextButton btnGold;
        [SerializeField] protected GartevikTextButton btnDiamonds;

        [SerializeField] protected GameObject starsPanel;
        [SerializeField] protected Text starsText;

        protected EventScheduler.Event energyEvent;

        /// <summary>
        /// Set in Awake and cleared in OnDestroy; a second panel logs an error but still replaces
        /// the reference.
        /// </summary>
        public static TopPanelMap Instance { get; private set; }

        protected void Awake()
        {
            if (Instance != null)
            {
                Debug.LogError("Only one instance of TopPanelMap allowed!", gameObject);
            }
            
            Instance = this;
            energyEvent = EventScheduler.Instance.GetEvent("EnergyTimerEvent");
            energyEvent.AddOnTimePeriodListener(SetEnergyTimer);

            btnHome.onClick.AddListener(ExitToCaseScreen);
            btnEnergy.onClick.AddListener(OpenBuyEnergy);
            btnGold.onClick.AddListener(OpenBank);
            btnDiamonds.onClick.AddListener(OpenBank);
        }
        
        protected void OnEnable()
        {
            // Until a chapter is loaded, Player values are not read and the labels keep whatever
            // they already held.
            if (!ChaptersManager.Instance.IsChapterLoaded)
            {
                return;
            }

            // Capacity goes before UpdateEnergy because UpdateEnergy takes its denominator from
            // energyBar.maxValue.
            UpdateXpLevel();
            UpdateEnergyBarCapacity();
            UpdateEnergy();
            UpdateGold();
            UpdateDiamonds();
            UpdateStars();
        }

        protected void OnDisable()
        {
            // Stops the periodic countdown while the panel is hidden; OnEnable restarts it through
            // UpdateEnergy if energy is still below the cap.
            energyEvent.StopPeriodicEvent();
        }
        
        public void UpdateXpLevel()
        {
            // Player.Level carries the progress toward the next level in its fraction: 7.25 shows
            // "7" and sets the bar to 0.25.
            float levelFloat = Player.Level;
            int level = (int)levelFloat;
            float fraction = levelFloat - level;

            xpLevelText.text = level.NumberToString();
            xpBar.value = fraction;
        }        

        public void UpdateEnergyBarCapacity()
        {
            int energyCap = Player.EnergyCap;
            energyBar.maxValue = energyCap;
            // The bar value is clamped to the new cap only when energy is at or above it. The text
            // still shows the raw energy, for example 120 / 100.
            if (Player.Energy >= energyCap)
            {
                energyBar.value = energyCap;
            }
            energyText.text = string.Format("{0} / {1}", Player.Energy, energyCap);
        }

        public void UpdateEnergy()
        {
            int energy = Player.Energy;
            // The maximum comes from the bar, so a cap change that has not yet gone through
            // UpdateEnergyBarCapacity still shows the old figure here.
            energyText.text = string.Format("{0} / {1}", energy, energyBar.maxValue);
            energyBar.value = energy;

            // Below the cap the countdown runs; at or above it the timer is stopped and hidden.
            if (Player.Energy < Player.EnergyCap)
            {
                EnergyTimerShow();
            }
            else
            {
                EnergyTimerHide();
            }
        }

        public void UpdateGold()
        {
            btnGold.Text = Player.Gold.NumberToString();
        }

        public void UpdateDiamonds()
        {
            btnDiamonds.Text = Player.Diamonds.NumberToString();
        }

        public void UpdateStars()
        {
            starsText.text = Player.Stars.NumberToString();
        }

        public static void Show()
        {
            // The static helpers go through Instance and need a live panel.
            Instance.gameObject.SetActive(true);
        }

        public static void Hide()
        {
            Instance.gameObject.SetActive(false);
        }

        /// <summary>
        /// Normal mode shows stars and endless mode shows the XP panel; each of these two methods
        /// turns one on and the other off.
        /// </summary>
        public static void SetNormalMode()
        {
            Instance.xpPanel.SetActive(false);
            Instance.starsPanel.SetActive(true);
        }

        public static void SetEndlessMode()
        {
            Instance.xpPanel.SetActive(true);
            Instance.starsPanel.SetActive(false);
        }

        public bool EventsEnabled
        {
            get { return uiInputEventsBlocker.EventsEnabled; }
            set { uiInputEventsBlocker.EventsEnabled = value; }
        }
                
        protected void ExitToCaseScreen()
        {
            Win2BtnDlg win;
            WindowsManager.Instance.OpenWindow(out win);
            win.SetMessageText(LocaleManager.Instance.GetString("common", "exit_to_case_screen"));
            // The dialog is closed before the scene switch starts.
            win.onOkButton = () =>
            {
                win.Close();

                Locations.CaseScreen.CaseScreen.SwitchTo();                
            };
        }

        protected void OpenBuyEnergy()
        {
            CurrencyHelper.ShowBuyEnergy();
        }
        
        protected void OpenBank()
        {
            WinBank win;
            WindowsManager.Instance.OpenWindow(out win);
        }

        public void SetEnergyTimer(System.TimeSpan time)
        {
            var str = LocaleManager.Instance.GetString("common", "MoreEnergyIn");

            double seconds = time.TotalSeconds;
            // A negative remaining time is shown as zero.
            if (seconds < 0f)
            {
                seconds = 0f;
            }
            energyTimerText.text = TextUtils.FArgs(str, Tools.TimeToString((float)seconds));
        }

        protected void EnergyTimerShow()
        {
            energyTimerText.gameObject.SetActive(true);

            // Starting only when not already running keeps each energy update from restarting the
            // period. The label is filled at once, so it does not wait for the first tick.
            if (!energyEvent.IsPeriodicEvent())
            {
                energyEvent.StartPeriodicEvent(1000);
                SetEnergyTimer(energyEvent.GetTimeRemains());
            }
        }
        
        protected void EnergyTimerHide()
        {
            if (energyEvent.IsPeriodicEvent())
            {
                energyEvent.StopPeriodicEvent();
            }
            energyTimerText.gameObject.SetActive(false);
        }

        protected void OnDestroy()
        {
            // Clears the static reference and the timer listener so later calls and ticks do not
            // reach a destroyed panel.
            Instance = null;
            energyEvent.RemoveTimePeriodListener(SetEnergyTimer);
        }
    }
}
