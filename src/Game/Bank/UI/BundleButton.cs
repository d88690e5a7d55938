/*
 * Unity view for one Bundle. Init fills in the amounts, the localized caption and the store price,
 * and clicks go to the callback passed to Init. Subscribe locks the button while a purchase is
 * pending, and the matching completion event unlocks it again.
 */
using ObleNia.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Game.Bank.UI
{
	[RequireComponent(typeof(GartevikButton))]
	public class BundleButton : MonoBehaviour
	{
		[SerializeField]
		protected GartevikButton button;
		[SerializeField]
		protected Text textDiamonds;
		[SerializeField]
		protected Text textGold;
		[SerializeField]
		protected Text textPriceCaption;
		[SerializeField]
		protected Text textPrice;

		public bool Interactable { get { return button.interactable; } set { button.interactable = value; } }
		public Bundle Bundle { get; private set; }
		public GartevikButton Button { get { return button; } }

		protected UnityAction<BundleButton> action;

		public void Init(Bundle bundle, UnityAction<BundleButton> callback)
		{
			this.Bundle = bundle;
			action = callback;
			// Interactable only for a non-null bundle whose store price has arrived; a null bundle
			// leaves the button disabled and the texts unchanged.
			button.interactable = bundle != null && bundle.Valid;

			if (bundle == null) return;

			textDiamonds.text = Helpers.Tools.NumberToString(bundle.Amount1);
			textGold.text = Helpers.Tools.NumberToString(bundle.Amount2);

			// The caption key is the GameObject name, with Data appended when Data exceeds 1: a
			// name "Offer" with Data 3 gives "Offer3", while Data 0 or 1 gives "Offer".
			string tagName = bundle.Data > 1 ? name + bundle.Data : name;
			textPriceCaption.text = LocaleManager.Instance.GetString("Bank", tagName);
			textPrice.text = bundle.LocalizedPrice;
		}

		public void Subscribe()
		{
			BankManager.OnPurchaseBundleCompleted += OnPurchaseCompleted;
			button.interactable = false;
		}

		/// <summary>
		/// Re-enables the button whether or not the bundle is valid.
		/// </summary>
		public void Unsubscribe()
		{
			BankManager.OnPurchaseBundleCompleted -= OnPurchaseCompleted;
			button.interactable = true;
		}

		public void OnPurchaseCompleted(Bundle bundle, ObleNia.PaymentSystem.PaymentState state)
		{
			// Completion events for other bundles are ignored; a matching product id, compared
			// ignoring case, unlocks the button whatever the payment state.
			if (string.Equals(bundle.ProductId, this.Bundle.ProductId, System.StringComparison.OrdinalIgnoreCase)) {
				Unsubscribe();
			}
		}

		protected void OnEnable()
		{
			button.onClick.AddListener(OnClick);
		}

		protected void OnDisable()
		{
			button.onClick.RemoveListener(OnClick);
		}

		private void OnClick()
		{
			if (action != null) {
				action(this);
			}
		}
	}

}
