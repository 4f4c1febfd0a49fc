/*
 * The contract a platform banner backend implements: it creates a view for an ad unit at a size
 * and position, loads ads from requests, and shows, hides or destroys that view. It raises events
 * as an ad loads, fails, opens, closes or leaves the app. Warning 067, for an event that is never
 * used, is suppressed from here on.
 */
#pragma warning disable 067
namespace GoogleMobileAds.Common
{
    using GoogleMobileAds.Api;
    using System;

    /// <summary>
    /// Callback that receives an ad's width and height as two integers.
    /// </summary>
    public delegate void NativeExpressAdSizeCallback(
        int adWidth, int adHeight);

    /// <summary>
    /// IBannerClient is a client interface to communicate with the
    /// GoogleMobileAdsBannerView.
    /// </summary>
    internal interface IBannerClient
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
        /// Creates the banner view with the given adUnitId, size, and position.
        /// </summary>
        void CreateBannerView(string adUnitId, AdSize adSize, AdPosition position);

        /// <summary>
        /// Make a request to fetch a new ad.
        /// </summary>
        void LoadAd(AdRequest request);

        /// <summary>
        /// Shows the banner view.
        /// </summary>
        void ShowBannerView();

        /// <summary>
        /// Hides the banner view.
        /// </summary>
        void HideBannerView();

        /// <summary>
        /// Destroys the banner view.
        /// </summary>
        void DestroyBannerView();
    }
}
