/*
 * Payment confirmation window. SetPayment adds one currency icon with its amount to the payment
 * panel.
 */
using UnityEngine;
using Game.Analytics;

namespace Game.Windows
{
    public class WinConfirmPay : ObleNia.Windows.WinBase
    {
        [SerializeField] protected Game.Windows.Common.RewardsPanel paymentPanel;

        public void SetPayment(CurrencyType currencyType, int value)
        {
            paymentPanel.AddIcon(currencyType, value);
        }
    }
}
