/*
 * Window whose title shows the localized caption formatted with the player's current level.
 */
using ObleNia;
using ObleNia.Windows;

namespace Game.Windows
{
    public class WinLevelUp : WinBase
    {
        protected override void Initialize(params object[] args)
        {
            SetTitleText(TextUtils.FArgs(Locale.GetString("caption"), Player.LevelInt));
        }
    }
}
