/*
 * A window type with no behavior beyond WinBase.
 */
using ObleNia.Windows;

namespace Game.Windows
{
    public class WinEndlessMode : WinBase
    {
    }
}
