/*
 * Mobile carrier name, ISO country code and carrier code, each returned as a string.
 */
namespace SwrveUnity.Device
{
    public interface ICarrierInfo
    {
        string GetName();

        string GetIsoCountryCode();

        string GetCarrierCode();

    }
}
