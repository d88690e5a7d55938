/*
 * Builds one button per day up to maxDaysCount from Lua reward tables. Days before the received
 * day are marked as claimed, and every day except the received one is dimmed. For the received day
 * a reward action is started, and OnClose completes it.
 */
using NLua;
using ObleNia;
using ObleNia.Actions;
using ObleNia.Actions.Classes;
using ObleNia.Windows;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Windows
{
    public class WinDailyReward : WinBase
    {
        [SerializeField] protected int maxDaysCount;
        [SerializeField] protected DailyRewardButton buttonPrefab;
        [SerializeField] protected Transform buttonsRoot;

        private IAction _rewardAction;

        protected override void Initialize(params object[] args)
        {
            // The day from Lua arrives as a long or double; it is clamped to the range 1..maxDaysCount.
            var receivedDays = Mathf.Clamp((int) System.Convert.ToDouble(args[0]), 1, this.maxDaysCount);
            if (!buttonPrefab)
            {
                Debug.LogErrorFormat("WinDailyReward: Please specify button prefab.");
                return;
            }

            // A day for which Lua returns no reward gets no button. With receivedDays 3 of 7, days
            // 1 and 2 are checked, day 3 is shown at full opacity and the rest are dimmed to 0.5.
            for (int i = 1; i <= maxDaysCount; i++)
            {
                string dayCaption = "day" + i;

                LuaTable reward;
                if (LuaAppScriptReflection.LuaHelper.CallFunction("helpers.GetReward", out reward, dayCaption))
                {
                    var button = Instantiate(buttonPrefab, this.buttonsRoot, false);
                    button.Caption = Locale.GetString(dayCaption);
                    button.AddReward(reward);
                    button.Check = i < receivedDays;
                    button.Alpha = i != receivedDays ? 0.5f : 1f;
                    if (i == receivedDays)
                    {
                        // Only the received day's table is converted to currency operations and
                        // handed to a RewardAction that is started here.
                        var currOps = Game.Helpers.CurrencyHelper.ConvertToCurrencyOperations(reward);
                        this._rewardAction =
                            Worker.Instance.StartAction<RewardAction>(args: new object[]
                            {
                                "WinDailyReward",
                                currOps,
                                "daily_bonus"
                            });
                    }

                    // The table is disposed after both the button and the currency conversion have
                    // used it.
                    reward.Dispose();
                }
            }
        }

        public override void OnClose()
        {
            // Completing the action at close is what grants the reward. Nothing is granted if no day
            // matched or the prefab was missing.
            if (_rewardAction != null)
                _rewardAction.Complete();
            _rewardAction = null;
            base.OnClose();
        }
    }
}
