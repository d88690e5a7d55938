/*
 * Button for a real-money DonatePack. It shows the amount, the store price and a badge. From
 * Subscribe onward it stays locked until BankManager reports a completed pack with the same
 * product id.
 */
using Game.Helpers;
using ObleNia.PaymentSystem;
using ObleNia.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Game.Bank.UI
{
	public class DonatePackButton : BuyButton
	{
		[SerializeField]
		protected GameObject badgeBestDeal;
		[SerializeField]
		protected GameObject badgeMostPopular;
		[SerializeField]
		protected Text textAmount;
		[SerializeField]
		protected Text textPrice;

		public bool Interactable { get { return button.interactable; } set { button.interactable = value; } }

		public override void Init(Pack pack, UnityAction<BuyButton> callback)
		{
			base.Init(pack, callback);
			// Requires a valid pack, meaning one whose store price has been set.
			button.interactable = (pack != null && pack.Valid);

			if (pack == null) return;

			textAmount.text = Tools.NumberToString(pack.Amount);
			textPrice.text = pack.LocalizedPrice;
		}

		public override void Subscribe()
		{
			BankManager.OnPurchasePackCompleted += OnPurchaseCompleted;
			button.interactable = false;
		}

		public override void Unsubscribe()
		{
			BankManager.OnPurchasePackCompleted -= OnPurchaseCompleted;
			button.interactable = true;
		}

		/// <summary>
		/// Badge 1 shows the best-deal badge and 2 the most-popular badge; any other value hides
		/// both.
		/// </summary>
		public void SetBadge(int badge)
		{
			badgeBestDeal.SetActive(badge == 1);
			badgeMostPopular.SetActive(badge == 2);
		}

		private void OnPurchaseCompleted(Pack pack, PaymentState state)
		{
			// Product ids are compared ignoring case; the payment state does not matter.
			if (string.Equals(pack.ProductId, Package.ProductId, System.StringComparison.OrdinalIgnoreCase)) {
				Unsubscribe();
			}
		}
	}
}
