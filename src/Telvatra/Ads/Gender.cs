/*
 * Ad targeting gender, with Unknown as the zero default.
 */
namespace Telvatra.Ads
{
    public enum Gender
    {
        Unknown,
        Male,
        Female
    }
}
