#if UNITY_ANDROID
namespace GoogleMobileAds.Api
{
    /// <summary> An object encapsulating information received by
    /// <see cref = "ICustomInAppPurchaseProcessor" />. </summary>
    public interface ICustomInAppPurchase
    {
        /// <summary> Gets the product id. </summary>
        /// <value>The product id.</value>
        string ProductId { get; }

        /// <summary> Records the resolution. </summary>
        void RecordResolution(PurchaseResolutionType resolution);
    }
}
#endif
