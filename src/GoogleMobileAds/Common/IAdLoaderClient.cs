#pragma warning disable 067
#if UNITY_ANDROID
namespace GoogleMobileAds.Common
{
    using System;

    using GoogleMobileAds.Api;

    /// <summary> Defines the client interface for interacting with AdLoaders. </summary>
    internal interface IAdLoaderClient
    {
        // Raised when an ad fails to load.
        event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        // Raised when native templates are loaded.
        event EventHandler<CustomNativeEventArgs> OnCustomNativeTemplateAdLoaded;

        /// <summary> Calls Google Mobile Ads' AdLoader::loadAd() method to load
        /// a native ad. </summary>
        void LoadAd(AdRequest request);
    }
}
#endif
