/*
 * Shows a window that asks the player to log in to Facebook and reports the outcome through
 * OnLoginResult. Initialize subscribes to the Facebook auth events first. It then either starts
 * the login at once and hides the window, or fills the reward panel from a Lua table and leaves
 * the login to the OK button. Each auth handler forwards one value: true on success, false on
 * cancel, or the error message string. OnDestroy removes the subscriptions.
 */
using Game.Windows.Common;
using ObleNia.Social;
using ObleNia.Windows;
using NLua;
using System;
using UnityEngine;

namespace Game.Windows
{
    public class WinFacebookNeedLogin : WinBase
    {
        [SerializeField] protected RewardsPanel rewardsPanel;

        /// <summary>
        /// Receives either a bool or a string, so a caller must check the runtime type of the
        /// argument.
        /// </summary>
        public Action<object> OnLoginResult { get; set; }

        protected override void Initialize(params object[] args)
        {
            BindEvents();
            // args[0] is always read; args[1] must be a LuaTable only when args[0] is false.
            bool autorizedByButton = (bool) args[0];
            if (autorizedByButton)
            {
                WindowsManager.Instance.SetBackAlpha(0);
                ObleNia.Social.Facebook.Login();
                gameObject.SetActive(false);
            }
            else
            {
                var rewardTable = (LuaTable) args[1];
                AddReward(rewardTable);
                onOkButton = () => ObleNia.Social.Facebook.Login();
            }
        }

        public string GetString(string strId)
        {
            return Locale.GetString(strId);
        }

        protected override void OnDestroy()
        {
            Analytics.Statistics.Instance.Event("Cyrenix.social_exit");
            UnBindEvents();
            base.OnDestroy();
        }

        void AddReward(LuaTable reward)
        {
            rewardsPanel.AddRewardFromLuaTable(reward);
        }

        void BindEvents()
        {
            ObleNia.Social.Facebook.OnAuthEvent += OnAutEvent;
            ObleNia.Social.Facebook.OnAuthEventError += OnAutEventError;
            ObleNia.Social.Facebook.OnAuthEventCancel += OnAutEventCancel;
        }

        void UnBindEvents()
        {
            ObleNia.Social.Facebook.OnAuthEvent -= OnAutEvent;
            ObleNia.Social.Facebook.OnAuthEventError -= OnAutEventError;
            ObleNia.Social.Facebook.OnAuthEventCancel -= OnAutEventCancel;
        }

        void OnAutEvent(IProfile profile)
        {
                OnLoginResult(true);
        }

        void OnAutEventError(string message)
        {
            OnLoginResult(message);
        }

        void OnAutEventCancel()
        {
            OnLoginResult(false);
        }

    }
}
