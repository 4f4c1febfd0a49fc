#if UNITY_ANDROID
namespace GoogleMobileAds.Api
{
    /// <summary> Defines native ad types available. </summary>
    public enum NativeAdType
    {
        /// <summary> Defines Custom Native type </summary>
        CustomTemplate = 0,
    }
}
#endif
