/*
 * Store front whose Init reports IAP as unavailable and whose other members do nothing, never
 * invoking their completions. A caller that waits on Init's result, as AdFreeIAPManager does with
 * IsIAPAvailable, never reaches those members.
 */
using System;

public class IAPWebAppStoreFront : IAPMobileStoreFront
{

    public void Init(Action<bool> completion)
    {
        completion(false);
    }
    
    public void FetchProducts()
    {
        
    }
    
    public string PriceForProductWithIdentifier(string identifier)
    {
        return null;
    }
    
    public void PurchaseProduct(string productID, Action<bool, int> completion, bool isConsumable = false)
    {

    }
    
    public void CheckProductForPurchase(string productID, Action<bool> completion)
    {
        
    }
    
    public void FetchPurchases(string[] productIDs, Action<ModelResponse> completion)
    {

    }
    
    public void ConsumePurchase(string productID, Action<bool, int> completion)
    {
        
    }
    
    public void RestorePurchases(Action<string, bool, int> callback, Action<ModelResponse> completion)
    {
        
    }

    public void RedeemCachedPurchase(Action<bool, int> callback)
    {
        
    }
    
    public void ValidateReceiptForTransaction(object transaction, Action<bool, int> completion)
    {
    }
}
