/*
 * Runs a fortune wheel window whose sectors and timings come from a Lua table. A free spin starts
 * a recharge countdown held by EventScheduler, and a paid spin charges diamonds before spinning.
 * InitFortuneWheel must run first: it reads the settings, wires the buttons, builds and rotates
 * one UI sector per Lua entry, and then hooks the recharge event. A spin picks the prize sector,
 * starts a RewardAction for it, and tweens the wheel so it stops on that sector; on completion the
 * reward icon is highlighted and the action completed. Update keeps the buttons disabled while a
 * spin or recharge runs.
 */
using Game.UI;
using Game.Windows.Common;
using ObleNia.Actions;
using ObleNia.Actions.Classes;
using ObleNia.UI;
using ObleNia.Windows;
using NLua;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Game.Analytics;
using Game.Helpers;
using ObleNia.Audio;
using UnityEngine.Events;

namespace Game.Windows
{
    public class WinFortuneWheel : WinBase
    {
        #region Fields
        [SerializeField] protected GameObject sectorPrefab;
        [SerializeField] protected GameObject sectors;

        [SerializeField] protected Button btnFreeSpin;
        [SerializeField] protected Text btnFreeSpinText;

        [SerializeField] protected CommonPayButton btnPaidSpin;
        [SerializeField] protected GartevikTextButton btnRewardSpin;

        [SerializeField] protected Transform wheel;

        /// <summary>
        /// Invoked by the reward button's click listener when set; a null value makes the click do
        /// nothing.
        /// </summary>
        public Action onRewardButton;
        #endregion

        #region Constants
        // EventScheduler event name for fortune wheel free button recharge
        public const string FortuneWheelEventName = "FortuneWheelFreeButtonEvent";

        // This event fires once when FortuneWheelEventName event is finished.
        public const string FortuneWheelFreeButtonListenerEventName = "FortuneWheelFreeButtonListenerEvent";
        #endregion

        #region Other objects
        /// <summary>
        /// Filled in Lua table order by InitUi; the list index is the sector number StartSpin uses,
        /// so element 0 is Lua prize sector 1.
        /// </summary>
        private readonly List<Sector> _sectors = new List<Sector>(8);
        #endregion

        #region Private properties

        /// <summary>
        /// The three durations are summed into one tween length in StartSpin.
        /// </summary>
        float _spinStartTime;
        float _spinTime;
        float _spinStopTime;

        // Cost of paid spin
        private int _paidSpinCost = 0;
        
        /// <summary>
        /// Lua function returning the recharge duration passed to EventScheduler.StartEvent; when
        /// null, a free spin logs an error and starts no timer.
        /// </summary>
        LuaFunction _rechargeTime;

        /// <summary>
        /// Optional Lua function returning a 1-based sector number; when null, StartSpin picks a
        /// random sector.
        /// </summary>
        private LuaFunction _prizeSectorFunc;

        /// <summary>
        /// Zero-based index of the pending prize; -1 before a spin and again after the reward is
        /// transferred.
        /// </summary>
        int _prizeSector;
        
        // EventScheduler event for checking free button recharge time
        EventScheduler.Event _freeButtonTimeEvent;

        /// <summary>
        /// Taken from the label before any countdown text replaces it, and restored when the timer
        /// ends.
        /// </summary>
        string _defaultTextFreeButtonSpin;
        GameObject _notifyIcon;

        /// <summary>
        /// Sector index under the wheel's current angle, compared on each tween step so one tick
        /// plays per sector crossed.
        /// </summary>
        int _currenSector;

        // Rotate animation
        LTDescr _animation;
        #endregion

        #region Properties

        /// <summary>
        /// Reads activeInHierarchy, so it reports false while any parent is inactive, even after
        /// being set to true.
        /// </summary>
        public bool PaidButtonActive
        {
            get
            {
                return btnPaidSpin.gameObject.activeInHierarchy;
            }
            set
            {
                btnPaidSpin.gameObject.SetActive(value);
            }
        }

        public bool RewardButtonActive
        {
            get
            {
                return btnRewardSpin.gameObject.activeInHierarchy;
            }
            set
            {
                btnRewardSpin.gameObject.SetActive(value);
            }
        }
        #endregion

        #region Unity & Window
        /// <summary>
        /// Pairs one sector's reward list, parsed from Lua, with its instantiated UI object.
        /// </summary>
        private class Sector
        {
            #region Properties
            public CurrencyOperations Reward { get; private set; }
            public GameObject UiSector { get; private set; }
            #endregion

            #region Parse
            /// <summary>
            /// Parse spin sector
            /// </summary>
            /// <param name="table">Lua table</param>
            public static Sector Parse(LuaTable table)
            {
                // A sector table without a Reward subtable yields null, which ends ReadSectors.
                var luaReward = table["Reward"] as LuaTable;
                if (luaReward == null)
                {
                    return null;
                }

                var result = new Sector();
                result.Reward = CurrencyHelper.ConvertToCurrencyOperations(luaReward);

                return result;
            }
            #endregion

            #region Public methods
            /// <summary>
            /// Attach fortune wheel sector
            /// </summary>
            /// <param name="sector">wheel sector</param>
            public void AttachUiSector(GameObject sector)
            {
                // The sector object must carry a RewardsPanel component.
                UiSector = sector;
                var rewardPanel = UiSector.GetComponent<RewardsPanel>();
                // Every reward item of the sector is shown on its panel.
                for (int i = 0; i < Reward.Count; i++)
                {
                    var currencyOperation = Reward[i];
                    rewardPanel.AddReward(currencyOperation.type, currencyOperation.value);
                }
            }

            /// <summary>
            /// Set sector desired angle
            /// </summary>
            public void SetAngle(int angle)
            {
                if (UiSector != null)
                {
                    // Rotates relative to the current rotation around Z, so two calls add their
                    // angles.
                    UiSector.transform.Rotate(new Vector3(0, 0, 1), angle);
                }
            }
            #endregion

        }

        #region Init
        /// <summary>
        /// Init window
        /// </summary>
        /// <param name="table">Lua data</param>
        public void InitFortuneWheel(LuaTable table, GameObject notificationIcon)
        {

            // Set before the null check, so it is -1 even when initialization stops early.
            _prizeSector = -1;

            _defaultTextFreeButtonSpin = btnFreeSpinText.text;
            _notifyIcon = notificationIcon;

            if (table == null)
            {
                Debug.LogError("WinFortuneWheel: Can't found table for initialization.");
                return;
            }

            // ReadWheelSettings must come before InitUi, which uses _paidSpinCost for the paid
            // button.
            ReadWheelSettings(table);
            BindButtonEvents();
            InitUi(table);
            SubscribeToEvents();
        }

        void SubscribeToEvents()
        {
            // Runs FreeButtonTimerEnd whenever the handler for this event name is called; the int
            // argument is ignored.
            HandlersHolder.Instance.AddHandler(FortuneWheelEventName, (int x) =>
            {
                FreeButtonTimerEnd();
            });

            // Null when no free spin has been taken yet.
            _freeButtonTimeEvent = EventScheduler.Instance.GetEvent(FortuneWheelEventName);
            SubscribePeriodicEvent();

            if (_freeButtonTimeEvent != null && _freeButtonTimeEvent.IsActive())
            {
                // Shows the remaining time at once instead of waiting for the first periodic tick.
                FreeButtonPeriodicEvent(_freeButtonTimeEvent.GetTimeRemains());

                // A nonzero count means the finish handler has been called, so the timer is ended
                // and the label restored now.
                int repeatCount = _freeButtonTimeEvent.GetAndResetHandlerCallsCount(FortuneWheelEventName);
                if (repeatCount > 0)
                {
                    FreeButtonTimerEnd();
                }
            }
        }


        void UnSubscribeToEvents()
        {
            HandlersHolder.Instance.RemoveHandler(FortuneWheelEventName);
            UnSubscribePeriodicEvent();
        }

        /// <summary>
        /// Detaches the countdown display, stops the scheduler event and puts the default label
        /// back.
        /// </summary>
        void FreeButtonTimerEnd()
        {
            UnSubscribePeriodicEvent();
            EventScheduler.Instance.StopEvent(FortuneWheelEventName);
            btnFreeSpinText.text = _defaultTextFreeButtonSpin;
        }
        void SubscribePeriodicEvent()
        {
            // Only an existing, running event gets the listener and a periodic tick.
            if(_freeButtonTimeEvent == null || !_freeButtonTimeEvent.IsActive())
            {
                return;
            }

            _freeButtonTimeEvent.AddOnTimePeriodListener(FreeButtonPeriodicEvent);
            _freeButtonTimeEvent.StartPeriodicEvent(1000);
        }
        void UnSubscribePeriodicEvent()
        {
            if(_freeButtonTimeEvent == null)
            {
                return;
            }

            // Runs even when the event is no longer active, so the listener is still removed after
            // it finishes.
            _freeButtonTimeEvent.StopPeriodicEvent();
            _freeButtonTimeEvent.RemoveTimePeriodListener(FreeButtonPeriodicEvent);
        }


        void FreeButtonPeriodicEvent(TimeSpan elapseTime)
        {
            // Negative remaining time is clamped to zero, e.g. 90.7 seconds is passed as 90.7f to
            // Tools.TimeToString.
            string str = Tools.TimeToString((float)Math.Max(0, elapseTime.TotalSeconds), false);
            btnFreeSpinText.text = str;
        }
        #endregion

        #region Update
        protected void Update()
        {
            // The buttons stay locked for the whole spin, since _animation is cleared only on
            // tween completion or cancel.
            bool enableBut = _animation == null;

            // The free button stays disabled while the recharge timer runs, even when the wheel is
            // idle.
            btnFreeSpin.interactable = (_freeButtonTimeEvent != null && _freeButtonTimeEvent.IsActive()) ? false : enableBut;
            // Alpha and interactable change only when the state flips, so the paid button is not
            // restyled every frame.
            if (btnPaidSpin.interactable != enableBut)
            {
                btnPaidSpin.SetAlpha(enableBut ? 1 : 0.25f);
                btnPaidSpin.interactable = enableBut;
            }
        }
        #endregion

        /// <summary>
        /// On window close
        /// </summary>
        public override void OnClose()
        {
            // LeanTween.cancel with true runs the completion callback, so a spin in progress still
            // transfers its reward before the window closes.
            TryToCancelAnimation();
            // Removes the scheduler handler and the tick listener so neither calls into this
            // window after it closes.
            UnSubscribeToEvents();
            base.OnClose();
        }

        /// <summary>
        /// Show Fortune Wheel notification
        /// </summary>
        public static void ProcessingFortuneWheelNotification(GameObject notificationIcon)
        {
            var freeButtonTimeEvent = EventScheduler.Instance.GetEvent(FortuneWheelEventName);

            if (freeButtonTimeEvent != null)
            {
                int repeatCount = freeButtonTimeEvent.GetAndResetHandlerCallsCount(FortuneWheelEventName);
                if (repeatCount > 0)
                {
                    // A finished recharge is stopped here as in SubscribeToEvents, so IsActive
                    // below reflects it.
                    EventScheduler.Instance.StopEvent(FortuneWheelEventName);
                }

                notificationIcon.SetActive(!freeButtonTimeEvent.IsActive());
            }
            else
            {
                notificationIcon.SetActive(true);
            }


        }


        #region Wheel settings init
        /// <summary>
        /// Read main wheel settings
        /// </summary>
        void ReadWheelSettings(LuaTable table)
        {
            // Lua numbers arrive as long or double, so they are converted to double before narrowing.
            _spinStartTime = (float) Convert.ToDouble(table["SpinStartTime"]);
            _spinTime = (float) Convert.ToDouble(table["SpinTime"]);
            _spinStopTime = (float) Convert.ToDouble(table["SpinStopTime"]);

            // The cast truncates toward zero, e.g. 4.9 becomes 4.
            _paidSpinCost = (int) Convert.ToDouble(table["PaidSpinCost"]);
            // A missing or non-function entry leaves the field null.
            _rechargeTime = table["RechargeTime"] as LuaFunction;
            _prizeSectorFunc = table["PrizeSector"] as LuaFunction;
        }

        /// <summary>
        /// Read next wheel sector
        /// </summary>
        IEnumerable<Sector> ReadSectors(LuaTable table)
        {
            // A null table logs an error and yields nothing, leaving the wheel with no sectors.
            if (table == null)
            {
                Debug.LogError("WinFortuneWheel: Can't found table for sectors initialization.");
                yield break;
            }

            // The table is disposed when enumeration ends or stops early.
            using (table)
            {
                // Order follows Lua table enumeration; the first non-table or unparsable entry
                // ends the sequence, and the sectors yielded before it are kept.
                foreach (KeyValuePair<object, object> keyValue in table)
                {
                    var sectorTable = keyValue.Value as LuaTable;
                    if (sectorTable == null)
                    {
                        Debug.LogErrorFormat("WinFortuneWheel: Can't found table for sector initialization. " + keyValue.Key);
                        yield break;
                    }
                    using (sectorTable)
                    {
                        var sector = Sector.Parse(sectorTable);
                        if (sector == null)
                        {
                            Debug.LogErrorFormat("WinFortuneWheel: Can't parse sector table. " + keyValue.Key);
                            yield break;
                        }
                        yield return sector;
                    }
                }
            }

        }
        #endregion

        #region Init Ui
        /// <summary>
        /// Init Ui elements
        /// </summary>
        void InitUi(LuaTable table)
        {
            //Init buttons values
            btnPaidSpin.SetParams(CurrencyType.Diamonds, _paidSpinCost);

            //Init wheel
            _sectors.Clear();
            // ReadSectors is lazy, so each sector is parsed just before its UI object is created.
            var sectorsTable = table["Sectors"] as LuaTable;
            var sectorJsons = ReadSectors(sectorsTable);
            int index = 0;
            foreach (var json in sectorJsons)
            {
                // With worldPositionStays false, the prefab keeps its local transform under the
                // sectors container.
                GameObject prefab = Instantiate(sectorPrefab, sectors.transform, false);
                prefab.name = "sector " + index++;
                json.AttachUiSector(prefab);
                _sectors.Add(json);
            }

            {
                // Integer degrees: 8 sectors give a step of 45, so sector i is turned to -45*i.
                var step = 360 / _sectors.Count;

                for (int i = 0, iMax = _sectors.Count; i < iMax; i++)
                {
                    _sectors[i].SetAngle(-i * step);
                }
            }
        }
        #endregion

        #region Have modifs
        void BindButtonEvents()
        {
            btnFreeSpin.onClick.AddListener(OnClickFreeSpin);
            btnPaidSpin.onClick.AddListener(OnClickPaidSpin);
            btnRewardSpin.onClick.AddListener(() =>
            {
                if (onRewardButton != null)
                {
                    onRewardButton();
                }
            });
        }


        /// <summary>
        /// On free button click
        /// </summary>
        void OnClickFreeSpin()
        {
            // Unity's object check skips an unset or destroyed icon.
            if (_notifyIcon)
            {
                _notifyIcon.SetActive(false);
            }
            // The recharge starts before the spin; without a recharge function it only logs, and
            // the spin still starts.
            StartFreeButtonTimeEvent();
            StartSpin();
            Statistics.Instance.Event("player.fortune_wheel.free_spin");
        }

        /// <summary>
        /// On paid button click
        /// </summary>
        void OnClickPaidSpin()
        {
            // The spin and the analytics run only in the success callback; a failed payment leaves
            // the wheel idle.
            CurrencyHelper.Pay(CurrencyType.Diamonds, _paidSpinCost, (result) =>
            {
                if (result)
                {
                    StartSpin();
                    var stat = Statistics.Instance;
                    stat.EconomyEvent(CurrencyType.Diamonds, -_paidSpinCost, "fortune_wheel");
                    stat.Event("player.fortune_wheel.paid_spin");
                }
            });
        }
        #endregion

        /// <summary>
        /// Start Free button recharge time event
        /// </summary>
        void StartFreeButtonTimeEvent()
        {
            if (_rechargeTime == null)
            {
                Debug.LogErrorFormat("WinFortuneWheel: Can't get time for rechange. Lua function not found.");
                return;
            }
            // An existing scheduler event is reused; a new one is registered with finish listeners
            // for both event names.
            _freeButtonTimeEvent = EventScheduler.Instance.GetEvent(FortuneWheelEventName);
            if (_freeButtonTimeEvent == null)
            {
                _freeButtonTimeEvent = EventScheduler.Instance.AddEvent(FortuneWheelEventName);
                _freeButtonTimeEvent.AddOnFinishListener(FortuneWheelEventName);
                _freeButtonTimeEvent.AddOnFinishListener(FortuneWheelFreeButtonListenerEventName);
            }


            // The first Lua return value is truncated to int and used as the event duration.
            var cost = (int)Convert.ToDouble(_rechargeTime.Call()[0]);
            EventScheduler.Instance.StartEvent(FortuneWheelEventName, cost);
            SubscribePeriodicEvent();
            FreeButtonPeriodicEvent(_freeButtonTimeEvent.GetTimeRemains());
        }

        /// <summary>
        /// Start wheel spin
        /// </summary>
        public void StartSpin()
        {
            // A click during a running spin is ignored; Update also disables the buttons then.
            if (_animation != null)
            {
                return;
            }

            if (_prizeSectorFunc != null)
            {
                // Lua sectors are 1-based, so a result of 3 selects _sectors[2].
                _prizeSector = (int)Convert.ToDouble(_prizeSectorFunc.Call()[0]) - 1;
            }
            else
            {
                // Range with int arguments excludes the upper bound, giving 0 to Count-1.
                _prizeSector = UnityEngine.Random.Range(0, _sectors.Count);
            }
            // Logged 1-based to match the Lua numbering.
            Statistics.Instance.AddEventPayload("Value", _prizeSector+1);
            Statistics.Instance.Event("player.fortune_wheel.prize_sector");

            Vector3 angle = wheel.transform.eulerAngles;
            var angleStep = 360f / _sectors.Count;

            //Init start sector
            _currenSector = Mathf.FloorToInt(Mathf.Abs(angle.z) / angleStep);

            //Get delta angle for rotate
            float deltaAngle = 360 + (360 - (_prizeSector * angleStep) + angle.z) + UnityEngine.Random.Range(-0.15f, 0.15f) * angleStep;

            // Example with 8 sectors (step 45), prize 2 and the wheel at 0: delta is
            // 360+(360-90+0) = 630, plus a jitter of up to 6.75. The wheel ends at -630, which
            // equals 90, cancelling sector 2's -90 rotation. The jitter stays within 15% of a
            // sector.
            var spinDuration = _spinStartTime + _spinTime + _spinStopTime;

            // The reward action starts before the tween and is completed only in TransferReward.
            var rewardAction = Worker.Instance.StartAction<RewardAction>(null, "WinFortuneWheel", _sectors[_prizeSector].Reward, "fortune_wheel");

            // One eased tween covers the whole summed duration, and each step sets the wheel's Z
            // angle through ApplyAngle.
            _animation = LeanTween.value(wheel.gameObject, (x) =>
            {
                ApplyAngle(angle, x);
            }, angle.z, angle.z - deltaAngle, spinDuration)
                .setEase(LeanTweenType.easeInOutQuad)
                .setOnComplete(()=> 
                {
                    // Cleared before TransferReward so Update re-enables the buttons on the next
                    // frame.
                    _animation = null;
                    TransferReward(rewardAction);                    
                });
        }

        /// <summary>
        /// Transfer reward animation
        /// </summary>
        void TransferReward(IAction action)
        {
            // Needs _prizeSector still holding the index set by StartSpin; it is reset to -1 at
            // the end.
            var sector = _sectors[_prizeSector];
            var rewardsPanel = (sector.UiSector.GetComponent<RewardsPanel>());
            // Only the first reward object is highlighted, even when the sector holds several
            // rewards.
            var reward = rewardsPanel.RewardsObjects.First();


            var icon = reward.Icon;
            float time = 0.3f;            

            // Pulses highlight intensity between 0 and 0.3 with ping-pong looping after a 0.1
            // second delay.
            LeanTween.value(icon.gameObject, (x) =>
            {
                icon.HighlightIntensity = x;
            }, 0f, 0.3f, time)
            .setDelay(0.1f).setEase(LeanTweenType.easeInOutCubic).setLoopPingPong(3);


            action.Complete();

            SoundPlayer.Instance.Play("common:wheel_win_prize");

            _prizeSector = -1;
        }

        /// <summary>
        /// Try to cancel LeanTween animation
        /// </summary>
        void TryToCancelAnimation()
        {
            if (_animation != null)
            {
                LeanTween.cancel(_animation.id, true);
                _animation = null;
            }
        }

        void ApplyAngle(Vector3 angle, float angleZ)
        {
            var angleStep = 360f / _sectors.Count;
            // Example at 45 degrees per sector: -100 maps to sector 2, and crossing -135 moves to
            // sector 3 and plays a tick.
            var testSector = Mathf.FloorToInt(Mathf.Abs(angleZ) / angleStep);

            if (_currenSector != testSector)
            {
                _currenSector = testSector;
                SoundPlayer.Instance.Play("common:wheel_spin_tick");
            }

            // angle is a copy of the start Euler angles, so X and Y keep their values from when
            // the spin began.
            angle.z = angleZ;
            wheel.transform.eulerAngles = angle;
        }
        #endregion
    }
}
