/*
 * Shows a conversation's phrases one at a time in a character comment window, either through a Lua
 * helper function or directly from a Conversation object. Start stores the conversation, the close
 * callback and the modal flag in static fields, closes any open comment window, and defers the
 * first phrase by one frame through a coroutine. Each later phrase is shown from the close handler
 * of the previous window, which also reports the phrase key and clears the shared state once
 * NextPhrase returns false. Because all state is static, only one conversation runs at a time.
 */
using System;
using System.Collections;
using ObleNia.Windows;
using UnityEngine;

namespace Game.Helpers
{
    public static class PopupConversation
    {
        /// <summary>
        /// The active conversation. It stays non-null while phrases are being shown, and Start uses
        /// its DialogName to ignore a repeated request for the same dialog.
        /// </summary>
        private static Conversation _conversation;
        private static Action<string> _onClosePhraseAction;
        private static bool _modal;
        /// <summary>
        /// Set by Start so that the next ShowPhrase call hands off to DelayShow instead of opening
        /// a window immediately.
        /// </summary>
        private static bool _flagFirst;

        public static void Start(string dlgName, LuaScriptHelper luaHelper,
            Action<string> onClosePhraseAction = null, bool modal = false)
        {
            // Passes the dialog name, callback and modal flag to the Lua function unchanged.
            luaHelper.CallFunction("helpers.ShowComment", dlgName, onClosePhraseAction, modal);
        }

        public static void Start(Conversation conversation, Action<string> onClosePhraseAction = null, bool modal = false)
        {
            // A second request for the dialog already running is ignored, with names compared
            // case-insensitively, so the conversation is not restarted. A null conversation skips
            // this check, resets the state, and DelayShow then finds nothing to show.
            if (conversation != null && _conversation != null &&
                string.Equals(_conversation.DialogName, conversation.DialogName, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            _modal = modal;
            // Any comment window still open is closed before the new callback and conversation are
            // stored.
            ClosePersCommentWindow();
            _onClosePhraseAction = onClosePhraseAction;
            _conversation = conversation;
            _flagFirst = true;
            ShowPhrase();
        }

        public static void Stop()
        {
            ClosePersCommentWindow();
            _conversation = null;
        }

        private static void ShowPhrase()
        {
            // The first phrase waits until the end of the frame. The flag is cleared first so that
            // the call coming back from DelayShow takes the normal path.
            if (_flagFirst)
            {
                _flagFirst = false;
                CoroutineStarter.StartCoroutine(DelayShow());
                return;
            }

            var phrase = _conversation.CurrentPhrase;
            var position = Game.UI.GamePanel.Instance.GetCommentPosition(phrase.CharName);

            Game.Windows.WinPersComment win;
            if (_modal)
            {
                WindowsManager.Instance.OpenWindow<Game.Windows.WinPersComment>(out win, _modal);
            }
            else
            {
                WindowsManager.Instance.OpenWindowPopUp<Game.Windows.WinPersComment>(out win, _modal);
            }

            win.SetMessageText(phrase.Text);
            win.SetPosition(position);
            // The lambda captures this phrase, so the callback gets the key of the phrase that was
            // shown even after the conversation advances. A null conversation, for example after
            // Stop, ends the chain.
            win.onCloseWindow = () =>
            {
                if (_onClosePhraseAction != null)
                {
                    _onClosePhraseAction(phrase.Key);
                }
                if (_conversation != null && _conversation.NextPhrase())
                {
                    ShowPhrase();
                }
                else
                {
                    _conversation = null;
                    _onClosePhraseAction = null;
                }
            };

            var textDelta = GetShowTime(phrase.Text);
            win.SetCloseTimer(textDelta);
        }

        private static IEnumerator DelayShow()
        {
            yield return new WaitForEndOfFrame();
            if (_conversation != null)
            {
                ShowPhrase();
            }
        }

        private static float GetShowTime(string text)
        {
            // Allows 0.1 per character with a floor of 3. For example, 20 characters give 2, which
            // is raised to 3, and 50 characters give 5.
            return Mathf.Max(3f, text.Length * 0.1f);
        }

        private static void ClosePersCommentWindow()
        {
            var windowManager = WindowsManager.Instance;
            if (windowManager.IsWindowOpened<Game.Windows.WinPersComment>())
            {
                windowManager.CloseWindow<Game.Windows.WinPersComment>();
            }
        }
    }
}
