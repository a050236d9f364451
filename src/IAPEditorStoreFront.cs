/*
 * Store front with fixed, immediate answers: IAP available, nothing already owned, and purchases,
 * consumes, restores and redemptions all reported at once without a real store.
 */
using System;
using Prime31;

public class IAPEditorStoreFront : IAPMobileStoreFront
{
    public void Init(Action<bool> completion)
    {
        completion(true);
    }
    
    public void FetchProducts(){}
    
    public string PriceForProductWithIdentifier(string identifier)
    {
        return null;
    }
    
    public void CheckProductForPurchase(string productID, Action<bool> completion)
    {
        completion(false);
    }
    
    public void FetchPurchases(string[] productIDs, Action<ModelResponse> completion)
    {
        completion(ModelResponse.Success);
    }
    
    public void PurchaseProduct(string productID, Action<bool, int> completion, bool isConsumable = false)
    {
        // AdFreeIAPManager treats (true, 0) as a status-0 result and shows the
        // could-not-reach-servers alert, not a successful purchase.
        completion(true, 0);        
    }
    
    public void ConsumePurchase(string productID, Action<bool, int> completion)
    {
        completion(true, 0);
    }
    
    public void RestorePurchases(Action<string, bool, int> callback, Action<ModelResponse> completion)
    {
        // This product ID matches neither ID in AdFreeIAPManager, whose restore callback therefore
        // ignores it; only the completion has an effect there.
        callback("com.melvenex.domino.ios.ad_free", true, 0);
        completion(ModelResponse.Success);
    }
    
    public void RedeemCachedPurchase(Action<bool, int> callback)
    {
        // AdFreeIAPManager treats (true, 200) as purchased and redeemed.
        callback(true, 200);
    }
    
    public void ValidateReceiptForTransaction(object transaction, Action<bool, int> completion)
    {
        completion(false, 200);
    }
    

}
