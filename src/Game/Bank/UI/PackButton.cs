/*
 * Button for a pack priced in game currency: it shows the currency icon, the amount with a plus
 * sign and the cost.
 */
using Game.Helpers;
using ObleNia.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Game.Bank.UI
{
	[RequireComponent(typeof(GartevikButton))]
	public class PackButton : BuyButton
	{
		[SerializeField]
		protected GameObject iconDiamonds;
		[SerializeField]
		protected GameObject iconGold;
		[SerializeField]
		protected Text textAmount;
		[SerializeField]
		protected Text textCost;

		public override void Init(Pack pack, UnityAction<BuyButton> callback)
		{
			base.Init(pack, callback);
			// Only the pack and callback are checked, not Valid; the cost shown is the pack's
			// Price, not a store price.
			button.interactable = (pack != null && callback != null);

			if (pack == null || callback == null) return;

			// Diamonds or Gold shows its own icon; any other currency hides both.
			iconDiamonds.SetActive(pack.Currency == CurrencyType.Diamonds);
			iconGold.SetActive(pack.Currency == CurrencyType.Gold);

			textAmount.text = "+" + Tools.NumberToString(pack.Amount);
			textCost.text = Tools.NumberToString(pack.Price);
		}
	}
}
