/*
 * Apple store front that reports IAP as available but leaves most operations empty, so their
 * completions are never invoked and the caller waits indefinitely. Prices come back as null, and
 * ConsumePurchase does nothing.
 */
using System;
using Prime31;

public class IAPAppleStoreFront : IAPMobileStoreFront
{
        public void Init(Action<bool> completion)
        {
            completion(true);
        }
    
        public void FetchProducts()
        {
        }
        
        public void CheckProductForPurchase(string productID, Action<bool> completion)
        {
        }
        
        public void FetchPurchases(string[] productIDs, Action<ModelResponse> completion)
        {
        }
        
        public string PriceForProductWithIdentifier(string identifier)
        {
            return null;
        }
        
        public void PurchaseProduct(string productID, Action<bool, int> completion, bool isConsumable = false)
        {
        }
        
        public void ConsumePurchase(string productID, Action<bool, int> completion)
        {
            //nada, not necessary.
        }
        
        public void RestorePurchases(Action<string, bool, int> callback, Action<ModelResponse> completion)
        {
        }
        
        public void ValidateReceiptForTransaction(object transaction, Action<bool, int> completion)
        {
        }
        
        public void RedeemCachedPurchase(Action<bool, int> callback)
        {
            // Always answers (false, 200). AdFreeIAPManager's handler has no earlier branch for an
            // invalid result whose status is not -1, so this produces the could-not-verify alert.
            callback(false, 200);
        }
}
