/*
 * Possible outcomes recorded for an in-app purchase, with fixed integer values.
 */
namespace GoogleMobileAds.Api
{
    /// <summary> Defines the possible resolutions of an in-app purchase. </summary>
    public enum PurchaseResolutionType
    {
        Failure = 0,
        Success = 1,
        Cancelled = 2,
        InvalidProduct = 3,
    }
}
