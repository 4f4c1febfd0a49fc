#if UNITY_ANDROID
namespace GoogleMobileAds.Api
{
    /// <summary> Clients implement this interface if they provide custom in-app  
    /// purchase mechanics. </summary>
    public interface ICustomInAppPurchaseProcessor
    {
        /// <summary> Processes in-app purchases for the Google Mobile Ads. </summary>
        /// <param name="purchase">Purchase.</param>
        void ProcessInAppPurchase(ICustomInAppPurchase purchase);
    }
}
#endif
