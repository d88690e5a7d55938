/*
 * Window that adds nothing to the one-button dialog it extends.
 */
using ObleNia;
using ObleNia.Windows;
using Game.UI;
using UnityEngine.UI;

namespace Game.Windows
{
    public class WinMiniGameFailed : Win1BtnDlg
    {
    }


}
