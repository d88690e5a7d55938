namespace ObleNia.PaymentSystem
{
    /// <summary>
    /// A product as the store describes it; the platform fills it in when the store is loaded.
    /// </summary>
    public class Product
    {
        public string Sku { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string LocalizedPrice { get; set; }
        public string PriceCurrencyCode { get; set; }
        public float Price { get; set; }
        public bool Consumable { get; set; }
    }
}
