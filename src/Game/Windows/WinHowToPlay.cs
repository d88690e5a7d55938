/*
 * Window type with no behavior beyond its WinBase base.
 */
using ObleNia.Windows;

namespace Game.Windows
{
    public class WinHowToPlay : WinBase
    {
    }
}
