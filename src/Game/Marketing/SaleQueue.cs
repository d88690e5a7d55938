/*
 * Holds at most one pending product and starts its purchase when DoTransaction is called. Set
 * replaces any pending id, but it is refused while a purchase is running.
 */
using ObleNia.PaymentSystem;
using UnityEngine;

namespace Game.Marketing
{
	public static class SaleQueue
	{
		public static bool Empty { get { return _curProductId == null; } }

		private static string _curProductId;
		private static bool _inProgress;

		public static bool Set(string productId)
		{
			if (_inProgress || string.IsNullOrEmpty(productId))
				return false;
			
			_curProductId = productId;
			return true;
		}

		public static void DoTransaction()
		{
			if (_inProgress || BankManager.IsTransactionInProgress || !BankManager.Initialized || _curProductId == null)
				return;

			BankManager.OnPurchaseOpFinished += TransactionEnd;
			if (BankManager.Purchase(_curProductId))
			{
				_inProgress = true;
			}
			else
			{
				BankManager.OnPurchaseOpFinished -= TransactionEnd;
				Debug.LogErrorFormat("Sale deeplink: Wrong product id: '{0}'!", _curProductId);
			}
			// Cleared whether or not the purchase started, so a rejected id is not retried.
			_curProductId = null;
		}

		private static void TransactionEnd(PaymentState state)
		{
			_inProgress = false;
			// Unsubscribes so that later purchases do not call back here.
			BankManager.OnPurchaseOpFinished -= TransactionEnd;
		}
	}
}
