namespace ObleNia.PaymentSystem
{
    /// <summary>
    /// The end of one purchase or restore. ReceiptInfo is null unless the purchase succeeded.
    /// </summary>
    public class PaymentResult
    {
        public PaymentResult(string sku, PaymentState state, bool restored, PaymentReceipt receipt)
        {
            ProductId = sku;
            State = state;
            Restored = restored;
            ReceiptInfo = receipt;
        }

        public string ProductId { get; private set; }
        public PaymentState State { get; private set; }
        public bool Restored { get; private set; }
        public PaymentReceipt ReceiptInfo { get; private set; }
    }
}
