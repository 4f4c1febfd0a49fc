namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Class holds specific product and the response to the provided 
    /// purchase operation.
    /// </summary>
    public interface IInAppPurchaseResult
    {
        /// <summary>
        /// Gets the product Id.
        /// </summary>
        string ProductId { get; }

        /// <summary>
        /// Finishes the purchase.
        /// </summary>
        void FinishPurchase();
    }
}
