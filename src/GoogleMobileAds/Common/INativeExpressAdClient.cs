#if UNITY_ANDROID
namespace GoogleMobileAds.Common
{
    using System;

    using GoogleMobileAds.Api;
    using GoogleMobileAds.Common;

    /// <summary>
    /// INativeExpressAdClient is a client interface to communicate with the
    /// NativeExpressAdView.
    /// </summary>
    internal interface INativeExpressAdClient
    {
        // Raised when an ad is successfully received.
        event EventHandler<EventArgs> OnAdLoaded;

        // Raised when an ad request failed.
        event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        // Raised when an ad is clicked.
        event EventHandler<EventArgs> OnAdOpening;

        // Raised when the user returned from the ad's destination URL.
        event EventHandler<EventArgs> OnAdClosed;

        // Raised when the ad will leave the application.
        event EventHandler<EventArgs> OnAdLeavingApplication;

        /// <summary>
        /// Creates a native express ad view with the given adUnitId, size, and
        /// position.
        /// </summary>
        void CreateNativeExpressAdView(string adUnitId, AdSize adSize, AdPosition position);

        /// <summary>
        /// Make a request to fetch a new native express ad.
        /// </summary>
        void LoadAd(AdRequest request);

        /// <summary>
        /// Shows the native express ad view.
        /// </summary>
        void ShowNativeExpressAdView();

        /// <summary>
        /// Hides the native express ad view.
        /// </summary>
        void HideNativeExpressAdView();

        /// <summary>
        /// Destroys the native express ad view.
        /// </summary>
        void DestroyNativeExpressAdView();
    }
}
#endif
