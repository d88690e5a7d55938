/*
 * An action that opens a Facebook login window and grants a one-time currency reward. The
 * Lua-table constructor turns the reward table into the "type=value" string kept in Parameters. It
 * also reads a global flag that records whether the reward was already granted, and passes that
 * flag to the window as its hidden-mode argument. A successful login result grants the reward,
 * sets the flag and runs the callback. Complete grants the reward only while the flag is unset and
 * Facebook reports a logged-in user, so the reward is not paid twice.
 */
using System;
using Game.Helpers;
using Game.Windows;
using ObleNia.Actions.Classes;
using ObleNia.Social;
using ObleNia.Windows;
using NLua;
using UnityEngine;

namespace Game
{
    public class FacebookLoginAction : ActionBase
    {
        private const string LoginKey = "facebook.login_reward";

        private WinFacebookNeedLogin _dialog;
        private readonly bool _dialogHiddenMode;
        private readonly Action _onSuccessLogin;
        private LuaTable _luaTable;

        public FacebookLoginAction(string tag, LuaTable table, Action onSuccessLogin) 
        {
            _onSuccessLogin = onSuccessLogin;
            _luaTable = table;

            // Read once, at construction. In hidden mode a failed or cancelled login closes the
            // window; otherwise the window stays open.
            _dialogHiddenMode = (bool)DataAccess.Instance.GlobalValueGet(LoginKey, false);

            Tag = tag;
            var operations = CurrencyHelper.ConvertToCurrencyOperations(table);
            Parameters = ActionCurrencyHelper.ToString(operations);
        }

        /// <summary>
        /// Rebuilds the action from a stored tag and Parameters string. The hidden-mode flag stays
        /// false, and no Lua table or success callback is set.
        /// </summary>
        public FacebookLoginAction(string tag, string parameters)
        {
            Tag = tag;        
            Parameters = parameters;
        }

        public override bool IsInstant
        {
            get { return false; }
        }

        public override bool IsRecoverable
        {
            get { return true; }
        }

        protected override void Execute()
        {
            WindowsManager.Instance.OpenWindow(out _dialog, _dialogHiddenMode, _luaTable);
            _dialog.OnLoginResult = OnLoginResult;
            // The close button drops the Lua table and finishes the action with true before
            // closing the window.
            _dialog.onCloseButton = () =>
            {
                _luaTable = null;
                Finish(true);
                _dialog.Close(); 
            };
        }

        public override void Complete()
        {
            // If OnLoginResult already paid the reward, the flag is set and this block is skipped.
            if (!(bool)DataAccess.Instance.GlobalValueGet(LoginKey, false) && ObleNia.Social.Facebook.IsLogged)
            {
                ActionCurrencyHelper.Reward(Parameters, "fb_connect");
                Debug.LogFormat("FacebookLoginAction: [{0}] Modify currency: {1}", Tag, Parameters);
                DataAccess.Instance.GlobalValueSet(LoginKey, true);
            }

            base.Complete();
        }

        private void OnLoginResult(object result)
        {
            // A string result counts as an error: a native alert is shown using the window's
            // caption and alert text.
            if (result is string)
            {
                string message = _dialog.GetString("ALERT_TEXT");
                string okBtnText = LocaleManager.Instance.GetGroup("common", true).GetString("btn_ok");

                NativeDialog.Create(_dialog.GetString("ALERT_CAPTION"), message, okBtnText, null, null);
                if (_dialogHiddenMode)
                {
                    _dialog.Close();
                }
            }
            else if ((bool)result) // Успешный Login
            {
                // Setting the flag right after paying keeps Complete from paying the same reward
                // again.
                ActionCurrencyHelper.Reward(Parameters, "fb_connect");
                DataAccess.Instance.GlobalValueSet(LoginKey, true);
                _dialog.Close();
                if (_onSuccessLogin != null)
                {
                    _onSuccessLogin();
                }
            }
            else if (_dialogHiddenMode)
            {
                _dialog.Close();
            }
        }
    }
}
