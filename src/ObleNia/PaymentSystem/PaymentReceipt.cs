namespace ObleNia.PaymentSystem
{
    /// <summary>
    /// The store's proof of one purchase, sent to the validation server and to analytics.
    /// </summary>
    public class PaymentReceipt
    {
        public string TransactionId;
        public string Receipt;
        public string ReceiptSignature;
    }
}
