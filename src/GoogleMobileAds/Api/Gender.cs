namespace GoogleMobileAds.Api
{
    /// <summary>
    /// A Google resource indicating gender information.
    /// </summary>
    public enum Gender
    {
        /// <summary>
        /// The gender value is unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// The gender value is male.
        /// </summary>
        Male = 1,

        /// <summary>
        /// The gender value is female.
        /// </summary>
        Female = 2,
    }
}
