/*
 * Adapts the GoogleIAB billing plugin to the store-front interface by turning its global events
 * into one-shot callbacks. Each request stores the caller's callback in a field, subscribes to the
 * matching success and failure events, then calls GoogleIAB; whichever event arrives invokes the
 * callback once, clears it and unsubscribes. Because a single field holds each kind of pending
 * callback, a second request of the same kind replaces the first one's callback. A purchase found
 * by a check or just bought is kept in _cachedPurchase so RedeemCachedPurchase can revalidate it,
 * and every purchase passes through IAPReceiptValidator before the caller hears back.
 */
using System;
using System.Collections.Generic;
using Prime31;
using Melvenex;

public class IAPGoogleStoreFront : IAPMobileStoreFront
{
	/// <summary>
	/// Passed to GoogleIAB.init; a null or empty key makes Init report IAP as unavailable without
	/// contacting billing.
	/// </summary>
	public string IAPKey = "YOUR_GOOGLE_PLAY_LICENSE_KEY";
	
    /// <summary>
    /// Both lists are replaced on each successful inventory query and stay null until the first
    /// one.
    /// </summary>
    public List<GooglePurchase> PurchasedProducts;
    public List<GoogleSkuInfo> AvailableProducts;
    
    private Action<bool> _initCallback; 
    
    private Action<bool> _checkedPurchaseCallback;
    private string _checkID;
    /// <summary>
    /// Set by a successful ownership check or a purchase and read by RedeemCachedPurchase; it is
    /// never cleared, so the last one found is the one redeemed.
    /// </summary>
    private GooglePurchase _cachedPurchase;
    
    private Action<ModelResponse> _fetchPurchasesCallback;
    
    private Action<bool, int> _purchaseProductCallback;
    private string _productID;
    /// <summary>
    /// Built per purchase and compared exactly against the returned purchase to tie the result to
    /// this request.
    /// </summary>
    private string _payload;
    
    private Action<bool, int> _consumePurchaseCallback;
    
    public void Init(Action<bool> completion)
    {
        _init(IAPKey, completion);
    }
    
    public void FetchProducts() {} //N/A in IAPGoogleStoreFront
    
    public void CheckProductForPurchase(string productID, Action<bool> completion)
    {
        _checkProductForPurchase(productID, completion);
    }
    
    public void FetchPurchases(string[] productIDs, Action<ModelResponse> completion)
    {
        _fetchPurchases(productIDs ,completion);
    }
     
    public string PriceForProductWithIdentifier(string identifier)
    {
        return _priceForProductWithIdentifier(identifier);
    }
        
    public void PurchaseProduct(string productID, Action<bool, int> completion, bool isConsumable = false)
    {
        _purchaseProduct(productID, completion, isConsumable);
    }
    
    public void ConsumePurchase(string productID, Action<bool, int> completion)
    {
		_consumePurchase(productID, completion);
    }
    
    public void RestorePurchases(Action<string, bool, int> callback, Action<ModelResponse> completion)
    {
        // Restoring is not supported here: the completion gets Fail at once and the per-product
        // callback is never called.
        completion(ModelResponse.Fail);
    }
    
    public void ValidateReceiptForTransaction(object transaction, Action<bool, int> completion)
    {
		_validateReceiptForTransaction( (GooglePurchase) transaction, completion);
    }

    public void RedeemCachedPurchase(Action<bool, int> callback)
    {
        _redeemCachedPurchase(callback);
    }

    //***IAP Google

    private void _init(string IAPKey, Action<bool> completion)
    {
        if (string.IsNullOrEmpty(IAPKey))
        {
            completion(false);
            return;
        }
        
        _initCallback = completion;
        // Handlers are attached before GoogleIAB.init so an answer that arrives straight away is
        // not missed.
        GoogleIABManager.billingSupportedEvent += BillingSupported;
        GoogleIABManager.billingNotSupportedEvent += BillingNotSupported;
        GoogleIAB.init(IAPKey);
    }

    private void BillingSupported()
	{
        if (_initCallback != null) _initCallback(true);
        _initCallback = null;
        
        // Unsubscribing after the first answer keeps a later billing event from re-running these
        // handlers.
        UnregisterBillingSupportedEvents();
    }

    private void BillingNotSupported(string error)
	{
        if (_initCallback != null) _initCallback(false);
        _initCallback = null;
        
        UnregisterBillingSupportedEvents();
    }

    private void UnregisterBillingSupportedEvents()
    {
        GoogleIABManager.billingSupportedEvent -= BillingSupported;
        GoogleIABManager.billingNotSupportedEvent -= BillingNotSupported;
    }
    

    /// <summary>
    /// Runs an inventory query for one ID and reports true only when that product is present in the
    /// Purchased state; a failed query also reports false.
    /// </summary>
    private void _checkProductForPurchase(string productID, Action<bool> completion)
    {
        string[] productIDs = {productID};
        
        _checkedPurchaseCallback = completion;
        _checkID = productID;

        FetchPurchases(productIDs, (response) => {
            if (response.IsSuccess)
            {
                if (PurchaseListIncludesProduct(_checkID, this.PurchasedProducts))
                {
	                GooglePurchase itemPurchase = PurchaseInPurchaseListByProductID(_checkID, this.PurchasedProducts);
	                // Kept so that a later RedeemCachedPurchase can revalidate the already-owned
	                // purchase without buying again.
	                _cachedPurchase = itemPurchase;
                    
                    //tell the coordinator
                    if (_checkedPurchaseCallback != null) _checkedPurchaseCallback(true);
                }
                else
                {
                    if (_checkedPurchaseCallback != null) _checkedPurchaseCallback(false);
                }

                _checkedPurchaseCallback = null;
            }
            else
            {
                if (_checkedPurchaseCallback != null) _checkedPurchaseCallback(false);
                _checkedPurchaseCallback = null;
            }
        });
    }
    
    private bool PurchaseListIncludesProduct(string productID, List<GooglePurchase> purchases)
    {
        foreach (GooglePurchase purchase in purchases)
        {
            // Only purchases in the Purchased state count, so an entry with the same ID in any
            // other state is treated as not owned.
            if (purchase.productId == productID && purchase.purchaseState == GooglePurchase.GooglePurchaseState.Purchased)
                    return true;
        }

        return false;
    }
    
    private GooglePurchase PurchaseInPurchaseListByProductID(string productID, List<GooglePurchase> purchases)
    {
        foreach (GooglePurchase purchase in purchases)
        {
            if (purchase.productId == productID && purchase.purchaseState == GooglePurchase.GooglePurchaseState.Purchased)
                    return purchase;
        }

        return null;
    }

    private void _fetchPurchases(string[] productIDs, Action<ModelResponse> completion)
    {
        // An empty or null ID list fails at once without a query or any event subscription.
        if (productIDs == null || productIDs.Length == 0) 
        {
            completion(ModelResponse.Fail);
            return;
        }
        
        _fetchPurchasesCallback = completion;
        
        GoogleIABManager.queryInventorySucceededEvent += QueryInventorySucceeded;
        GoogleIABManager.queryInventoryFailedEvent += QueryInventoryFailed;
        GoogleIAB.queryInventory(productIDs);
    }
    
    private void QueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
    {
        // Inventory results are stored before the callback runs, so the callback can read
        // PurchasedProducts and AvailableProducts.
        this.PurchasedProducts = purchases;
        this.AvailableProducts = skus;

        if (_fetchPurchasesCallback != null) _fetchPurchasesCallback(ModelResponse.Success);
        _fetchPurchasesCallback = null;
        
        UnregisterQueryInventoryEvents();
    }

    private void QueryInventoryFailed(string error)
    {
        if (_fetchPurchasesCallback != null) _fetchPurchasesCallback(ModelResponse.Fail);
        _fetchPurchasesCallback = null;
        
        UnregisterQueryInventoryEvents();
    }
    
    private void UnregisterQueryInventoryEvents()
    {
        GoogleIABManager.queryInventorySucceededEvent -= QueryInventorySucceeded;
        GoogleIABManager.queryInventoryFailedEvent -= QueryInventoryFailed;
    }
    
    
    /// <summary>
    /// Looks up the price in AvailableProducts from the last inventory query; it returns null
    /// before any query and when no SKU matches.
    /// </summary>
    private string _priceForProductWithIdentifier(string identifier)
    {
        if (this.AvailableProducts == null || this.AvailableProducts.Count == 0) return null;
        foreach (GoogleSkuInfo product in this.AvailableProducts)
        {
            if (string.Equals(product.productId, identifier))
            {
                return product.price;
            }
        }

        return null;
    }
    
    private void _purchaseProduct(string productID, Action<bool, int> completion, bool isConsumable = false)
    {
        if (string.IsNullOrEmpty(productID)) 
        {
            // An empty product ID reports (false, -1), which AdFreeIAPManager handles as a cancel.
            completion(false, -1);
            return;
        }

        _productID = productID;
        _purchaseProductCallback = completion;

        GoogleIABManager.purchaseSucceededEvent += PurchaseProductSucceeded;
        GoogleIABManager.purchaseFailedEvent += PurchaseProductFailed;
        string randomString = Utilities.RandomString(10);
        
        // For example, a consumable purchase gets "CONSUME|" followed by ten random characters,
        // and a non-consumable one gets "NONCONSUME|" followed by ten; because "NONCONSUME" does
        // not begin with "CONSUME", the StartsWith test later tells them apart.
        this._payload = isConsumable ? "CONSUME" : "NONCONSUME";
        this._payload = this._payload + "|" + randomString;
        GoogleIAB.purchaseProduct(this._productID, this._payload);
    }
    
    private void PurchaseProductSucceeded(GooglePurchase purchase)
    {
        // A null purchase, a different payload or a different product ID is rejected with (false,
        // 0) and never validated.
        if (purchase == null || purchase.developerPayload != this._payload || _productID != purchase.productId)
        {
            if (_purchaseProductCallback != null) _purchaseProductCallback(false, 0);
        _purchaseProductCallback = null;
            UnregisterPurchaseProductEvents();
        }
        else
        {
            _cachedPurchase = purchase;
            
            // Validation runs asynchronously, so the purchase events are unsubscribed below before
            // this callback returns; the stored callback is read when validation finishes.
            ValidateReceiptForTransaction(purchase, (valid, status) => {
                if (_purchaseProductCallback != null)
                {
                    if (valid)
                    {
                        if (purchase.developerPayload.StartsWith("CONSUME"))
                        {
                            // A valid consumable hands the caller's callback to ConsumePurchase,
                            // so the caller hears only after consumption and a second validation;
                            // clearing the field keeps the callback from also being called here.
                            ConsumePurchase(purchase.productId, _purchaseProductCallback);
                            _purchaseProductCallback = null;
                        }
                        else
                        {
                            if (_purchaseProductCallback != null) _purchaseProductCallback(valid, status);
                            _purchaseProductCallback = null;
                        }
                    }
                    else
                    {
                        // Invalid validation results are passed to the caller unchanged.
                        _purchaseProductCallback(valid, status);
                    }
                }
                _purchaseProductCallback = null;
            });

            UnregisterPurchaseProductEvents();
        }
    }

    private void PurchaseProductFailed(string error, int response)
    {
        // Every purchase failure is reported as (false, -1), whatever error code the plugin gave.
        if (_purchaseProductCallback != null) _purchaseProductCallback(false, -1);
        		_purchaseProductCallback = null;

        UnregisterPurchaseProductEvents();
    }

    private void UnregisterPurchaseProductEvents()
    {
        GoogleIABManager.purchaseSucceededEvent -= PurchaseProductSucceeded;
        GoogleIABManager.purchaseFailedEvent -= PurchaseProductFailed;
    }

    private void _consumePurchase(string productID, Action<bool, int> completion)
    {
        if (string.IsNullOrEmpty(productID)) 
        {
            completion(false, 0);
            return;
        }

        _consumePurchaseCallback = completion;

        GoogleIABManager.consumePurchaseSucceededEvent += ConsumePurchaseSucceeded;
        GoogleIABManager.consumePurchaseFailedEvent += ConsumePurchaseFailed;
        GoogleIAB.consumeProduct(productID);
    }

    private void ConsumePurchaseSucceeded(GooglePurchase purchase)
    {
        // The consumed purchase is validated again and that result is what the stored callback
        // receives; the validator checks the callback for null, so none being stored is allowed.
        ValidateReceiptForTransaction(purchase, _consumePurchaseCallback);
        _consumePurchaseCallback = null;

        UnregisterConsumeProductEvents();
    }

    private void ConsumePurchaseFailed(string error)
    {
        if (_consumePurchaseCallback != null) _consumePurchaseCallback(false, -1);
        _consumePurchaseCallback = null;
        
        UnregisterConsumeProductEvents();
    }

    private void UnregisterConsumeProductEvents()
    {
        GoogleIABManager.consumePurchaseSucceededEvent -= ConsumePurchaseSucceeded;
        GoogleIABManager.consumePurchaseFailedEvent -= ConsumePurchaseFailed;
    }
    
    /// <summary>
    /// A new IAPReceiptValidator is created for each validation, so concurrent validations do not
    /// share its stored callback.
    /// </summary>
    private void _validateReceiptForTransaction(GooglePurchase transaction, Action<bool, int> completion)
    {
		IAPReceiptValidator receiptValidate = new IAPReceiptValidator(); 
		receiptValidate.ValidateTransaction(transaction,  (valid, status) => {
            if (completion != null) completion(valid, status);
        }); 	
    }
    
    private void _redeemCachedPurchase(Action<bool, int> callback)
    {
        // With nothing cached the callback gets (false, 0), which AdFreeIAPManager shows as a
        // could-not-verify alert.
        if (this._cachedPurchase != null)
        	ValidateReceiptForTransaction(this._cachedPurchase, callback);
        else            
            callback(false, 0);
    }
}
