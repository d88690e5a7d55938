/*
 * Window that shows a hint text, set either from a single string argument at initialization or
 * later through SetText.
 */
using ObleNia.UI;
using ObleNia.Windows;

namespace Game.Windows
{
    public class WinHintMG : WinBase
    {
        [UnityEngine.SerializeField]
        protected GartevikText textObj;

        protected override void Initialize(params object[] args)
        {
            if (args.Length == 1)
            {
                textObj.text = (string)args[0];
            }
        }

        public void SetText(string text)
        {
            textObj.text = text;
        }
    }
}
