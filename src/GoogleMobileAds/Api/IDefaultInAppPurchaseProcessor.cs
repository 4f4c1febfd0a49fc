namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Interface defining methods required to validate and process in app 
    /// purchases.
    /// </summary>
    public interface IDefaultInAppPurchaseProcessor
    {
        /// <summary>
        /// Logic implemented to processes the purchase and call 
        /// IInAppPurchaseResult.FinishPurchase() accordingly.
        /// </summary>
        /// <param name="result">Instance described by provided product Id and 
        /// response.</param>
        void ProcessCompletedInAppPurchase(IInAppPurchaseResult result);

        /// <summary>
        /// Specifies if the provided self-managed in-app billing key is valid. If this 
        /// method returns true and you are using self-managed in-app billing, 
        /// the purchase will proceed.
        /// </summary>
        /// <param name="sku">In app purchase stock keeping unit key.</param>
        /// <returns>value indicating the validity of the provided key.</returns>
        bool IsValidPurchase(string sku);

        /// <summary>
        /// Gets the Android public key used for in-app purchase validation with 
        /// Google secured in-app billing.
        /// </summary>
        /// <value>The public key.</value>
        string AndroidPublicKey { get; }
    }
}
