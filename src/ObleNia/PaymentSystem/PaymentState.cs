/*
 * Payment outcomes; Unknown is listed first, so it is the zero default.
 */
namespace ObleNia.PaymentSystem
{
    public enum PaymentState
    {
        Unknown,
        Success,
        Fail,
        NoInternetConnection,
        Pending,
        Cancel
    }
}
