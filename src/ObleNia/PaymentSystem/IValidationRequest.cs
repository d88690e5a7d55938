/*
 * Builds the payment validation payload as bytes and parses the byte answer into a bool.
 */
namespace ObleNia.PaymentSystem
{
    public interface IValidationRequest
    {
        string Uri { get; }
        byte[] GetRequestPayload(string platform, PaymentResult result);
        bool Parsing(string productId, byte[] answer);
    }
}
