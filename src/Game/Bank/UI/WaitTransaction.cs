/*
 * Modal that waits for a purchase. Open subscribes to BankManager.OnPurchaseOpFinished and shows
 * the spinner. The reported state either closes the modal or switches it to a cancel or
 * connection-error screen. Close unsubscribes, hides and then reports to onResult; the cancel and
 * error buttons close it with false.
 */
using Game.UI;
using ObleNia.PaymentSystem;
using ObleNia.UI;
using System;
using UnityEngine;

namespace Game.Bank.UI
{
	public class WaitTransaction : MonoBehaviour
	{
		[SerializeField]
		protected GameObject waitScreen;
		[SerializeField]
		protected ImageSpinner waitSpinner;
		[SerializeField]
		protected GameObject cancelScreen;
		[SerializeField]
		protected GartevikTextButton btnCancel;

		[SerializeField]
		protected GameObject errorScreen;
		[SerializeField]
		protected GartevikTextButton btnError;

		public Action<bool> onResult;

		public void Show()
		{
			// Resetting the other screens stops an earlier cancel or error view from showing when
			// the modal opens again.
			errorScreen.SetActive(false);
			cancelScreen.SetActive(false);
			waitScreen.SetActive(true);

			waitSpinner.Show();
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			waitSpinner.Hide();
			gameObject.SetActive(false);
		}

		public void Subscribe()
		{
			BankManager.OnPurchaseOpFinished += OnPurchaseOpFinished;
		}

		public void Unsubscribe()
		{
			BankManager.OnPurchaseOpFinished -= OnPurchaseOpFinished;
		}

		public void Open()
		{
			Subscribe();
			Show();
		}

		/// <summary>
		/// The subscription is dropped before onResult runs, so a callback that reopens the modal
		/// subscribes cleanly.
		/// </summary>
		public void Close(bool result = false)
		{
			Unsubscribe();
			Hide();

			if (onResult != null) {
				onResult(result);
			}
		}

		/// <summary>
		/// The modal stays subscribed and visible; only a press of the cancel or error button
		/// closes it.
		/// </summary>
		protected void Cancel(bool connectError)
		{
			waitScreen.SetActive(false);
			if (connectError) {
				errorScreen.SetActive(true);
			} else {
				cancelScreen.SetActive(true);
			}
		}

		protected void OnHide()
		{
			Close(false);
		}

		protected void OnPurchaseOpFinished(PaymentState state)
		{
			switch (state) {
				case PaymentState.Success:
					Close(true);
					break;
				case PaymentState.NoInternetConnection:
				case PaymentState.Cancel:
					// No connection selects the error screen, and a user cancel selects the cancel
					// screen.
					Cancel(state == PaymentState.NoInternetConnection);
					break;
				default:
					Close(false);
					break;
			}
		}

		/// <summary>
		/// The buttons are wired once per component, and both close the modal with false.
		/// </summary>
		protected void Awake()
		{
			btnCancel.onClick.AddListener(OnHide);
			btnError.onClick.AddListener(OnHide);
		}
	}
}
