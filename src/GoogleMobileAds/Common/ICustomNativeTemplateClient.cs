#if UNITY_ANDROID
namespace GoogleMobileAds.Common
{
    using System;
    using System.Collections.Generic;

    /// <summary> Defines the client interface for interacting with Custom 
    /// Native Template. </summary>
    internal interface ICustomNativeTemplateClient
    {
        string GetTemplateId();

        byte[] GetImageByteArray(string key);

        List<String> GetAvailableAssetNames();

        string GetText(string key);

        void PerformClick(string assetName);

        void RecordImpression();
    }
}
#endif
