// Stand-in for the Google Mobile Ads plug-in (GoogleMobileAds.Api). It reaches no ad server: LoadAd
// marks an ad loaded, and what the phone would show over the game is printed as one line.
using System;

namespace GoogleMobileAds.Api
{
    public enum AdPosition { Bottom }

    public sealed class AdSize
    {
        public static readonly AdSize SmartBanner = new AdSize("SmartBanner");
        readonly string name;
        AdSize(string name) { this.name = name; }
        public override string ToString() { return name; }
    }

    public sealed class AdRequest
    {
        public sealed class Builder
        {
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public sealed class AdFailedToLoadEventArgs : EventArgs { }

    public sealed class BannerView
    {
        readonly AdSize size;
        readonly AdPosition position;

        public BannerView(string adUnitId, AdSize size, AdPosition position)
        {
            this.size = size;
            this.position = position;
        }

        // A loaded banner shows at once.
        public void LoadAd(AdRequest request) { Console.WriteLine($"ad: {size} banner shown at {position}"); }
        public void Destroy() { }
    }

    public sealed class InterstitialAd
    {
        bool loaded;

        public InterstitialAd(string adUnitId) { }
        public void LoadAd(AdRequest request) { loaded = true; }
        public bool IsLoaded() { return loaded; }

        public void Show()
        {
            if (loaded) Console.WriteLine("ad: interstitial shown");
        }

        public void Destroy() { loaded = false; }
    }
}
