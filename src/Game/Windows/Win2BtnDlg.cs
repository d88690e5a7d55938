/*
 * Two-button confirmation window; callers set the message, optional button captions and the
 * onOkButton action.
 */
using UnityEngine;
using UnityEngine.UI;
using ObleNia.Windows;

namespace Game.Windows
{
    public class Win2BtnDlg : WinBase
    {
        [SerializeField] protected Text msgText;

        public void SetMessageText(string text)
        {
            msgText.text = text;
        }

        public void SetButtons(string btnOkText, string btnCancelText)
        {
            // Each caption goes to the first Text found under the inherited button.
            btnOk.GetComponentInChildren<Text>().text = btnOkText;
            btnCancel.GetComponentInChildren<Text>().text = btnCancelText;
        }
    }
}
