/*
 * Works like PackButton but shows only the currency icon and the cost, without the amount; it
 * needs both a pack and a callback to be interactable.
 */
using Game.Helpers;
using ObleNia.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Game.Bank.UI
{
	[RequireComponent(typeof(GartevikButton))]
	public class RestoreButton : BuyButton
	{
		[SerializeField]
		protected GameObject iconDiamonds;
		[SerializeField]
		protected GameObject iconGold;
		[SerializeField]
		protected Text textCost;

		public override void Init(Pack pack, UnityAction<BuyButton> callback)
		{
			base.Init(pack, callback);
			button.interactable = (pack != null && callback != null);

			if (pack == null || callback == null) return;

			// Diamonds or Gold shows its own icon; any other currency hides both.
			iconDiamonds.SetActive(pack.Currency == CurrencyType.Diamonds);
			iconGold.SetActive(pack.Currency == CurrencyType.Gold);
			textCost.text = Tools.NumberToString(pack.Price);
		}
	}
}
