/*
 * One-button dialog window that adds only the ability to set its message text to WinBase.
 */
using ObleNia.Windows;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Windows
{
    public class Win1BtnDlg : WinBase
    {
        [SerializeField] protected Text msgText;

        public void SetMessageText(string text)
        {
            msgText.text = text;
        }
    }
}
