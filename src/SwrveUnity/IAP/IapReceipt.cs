/*
 * Supplies an in-app purchase receipt encoded as Base64 text.
 */
namespace SwrveUnity.IAP
{
    public interface IapReceipt
    {
        string GetBase64EncodedReceipt();
    }
}
