using Game.Locations.Map;
using Game.UI;
using ObleNia;
using ObleNia.Windows;
using UnityEngine;

namespace Game.Windows
{
	public class WinUnlockCase : WinBase
    {

        [SerializeField]
        protected Game.UI.CommonPayButton btnUnlock;
        [SerializeField]
		protected UnityEngine.UI.Text infoText;

		protected override void Initialize(params object[] args)
        {
            btnUnlock.onClick.AddListener(OnOkPressed);
            // The args are [0] a key in the "common" group, [1] the second format value and [2]
            // the diamond price, a boxed long or double from Lua, converted to double before
            // narrowing.
            var localeText = LocaleManager.Instance.GetString("common",(string)args[0]);
            infoText.text = Locale.GetString("text_tasks").FArgs(localeText, args[1]);
            btnUnlock.SetParams(Locale.GetString("unlock_button"), CurrencyType.Diamonds, (int)System.Convert.ToDouble(args[2]));
        }
	}
}
