/*
 * Coordinates the ad-free in-app purchase through one lazily created shared instance that owns a
 * store front and tracks availability, ownership and whether a purchase is in progress. Every
 * public action first runs Init, which builds the store front and waits once for its availability
 * answer; later calls reuse that answer. Checks, purchases, restores and resets go to the store
 * front with a product ID chosen by platform. Purchase and redemption results all funnel into
 * HandleAdFreePurchaseResponse, which turns each valid/status pair into flag changes, Did* events,
 * Successometer messages and retry alerts.
 */
using System;
using Prime31;
using UnityEngine;

//Singleton, because we want to be consistent about what products we've purchased and what are available.
public class AdFreeIAPManager
{
    private static AdFreeIAPManager _instance;
    /// <summary>
    /// Each Did* event is checked for null before it is raised, so having no subscribers is
    /// allowed.
    /// </summary>
    public event Action DidPurchase;
    public event Action DidRestorePurchase;
    public event Action DidResetPurchase;
    public event Action DidError;
    public event Action DidCompleteCheckForAdFree;
    /// <summary>
    /// Set only by Init's store front callback; every public action reads it before touching
    /// StoreFront.
    /// </summary>
    public bool IsIAPAvailable = false;
    public bool IsAdFreePurchased = false;
    /// <summary>
    /// Set true when a purchase or restore starts and cleared when its store callback returns; a
    /// check that leads into PurchaseAdFree keeps it true until the purchase callback.
    /// </summary>
    public bool IsCurrentlyPurchasing = false;

    /// <summary>
    /// Null until the first Init call builds it.
    /// </summary>
    public IAPMobileStoreFront StoreFront;
    
    /// <summary>
    /// Becomes true only inside the store front's Init callback, so it marks a finished
    /// availability check rather than a started one.
    /// </summary>
    private bool _isInitialized = false;
    
	public static AdFreeIAPManager Instance
	{
		get
		{
			if (_instance == null)
			{
                // Double-checked lock: the outer null test avoids locking on every access, and the
                // inner test stops two threads that both saw null from each creating an instance.
                lock(_syncRoot)
                {
                    if (_instance == null) _instance = new AdFreeIAPManager();
                }
			}
			return _instance;
		}
	}

    private static object _syncRoot = new object();
    

    //initialize important stuff.
    private void Init(Action completion)
    {
        // Once initialized, completion runs synchronously on the caller's stack; otherwise it runs
        // whenever the store front answers.
        if (_isInitialized)
        {
            completion();
            return;
        }
        
        // Init constructs IAPGoogleStoreFront whatever the platform; only the product ID passed to
        // it varies.
        StoreFront = new IAPGoogleStoreFront();

        StoreFront.Init((isIAPAvailable) => {
            _isInitialized = true;    
            IsIAPAvailable = isIAPAvailable;
            completion();
        });
    }
    
    /// <summary>
    /// Reports ownership to completion first, then for an owned product raises DidRestorePurchase
    /// and offers redemption; DidCompleteCheckForAdFree fires last on every path, including when
    /// the store is unavailable.
    /// </summary>
    public void CheckForAdFree(Action<bool> completion)
    {
        Init(() => {
            if (this.IsIAPAvailable)
            {
                // With IAPGoogleStoreFront a positive check also caches the purchase, which
                // AlertForAdFreeRedeption's Android path later revalidates.
                StoreFront.CheckProductForPurchase(Application.platform == RuntimePlatform.IPhonePlayer ? _iosAdFreeProductID : _googleAdFreeProductID, (isPurchased) => {
                    if (isPurchased)
                    {
                        this.IsAdFreePurchased = true;
                        completion(true);
                        
                        if (this.DidRestorePurchase != null) this.DidRestorePurchase();
                        
                        AlertForAdFreeRedeption();
                    }
                    else
                    {
                        this.IsAdFreePurchased = false;
                        completion(false);
                    }

                    if (this.DidCompleteCheckForAdFree != null) this.DidCompleteCheckForAdFree();
                });
            }
            else
            {
                completion(false);    
                if (this.DidCompleteCheckForAdFree != null) this.DidCompleteCheckForAdFree();
            }
        });
    }
    
    /// <summary>
    /// If the product is already owned this offers redemption instead of buying again; only an
    /// unowned product reaches PurchaseAdFree.
    /// </summary>
    public void PromptForPurchaseOrRestoreAdFree()
    {
        Init(() => {
            if (this.IsIAPAvailable)
            {
                Successometer.Instance.Show("Checking store");
                this.IsCurrentlyPurchasing = true;
                
                this.StoreFront.CheckProductForPurchase(Application.platform == RuntimePlatform.IPhonePlayer ? _iosAdFreeProductID : _googleAdFreeProductID, (isPurchased) => {
                    if (isPurchased)
                    {
                        AlertForAdFreeRedeption();

                        this.IsAdFreePurchased = true;
                        this.IsCurrentlyPurchasing = false;
                
                        if (this.DidRestorePurchase != null) this.DidRestorePurchase();
                    }
                    else
                    {
                        PurchaseAdFree();
                    }
                });
            }
            else
            {
                Successometer.Instance.FailAndHide("Can't reach store");
                this.IsCurrentlyPurchasing = false;
            }
        });
    }
    
    /// <summary>
    /// Runs without Init and is reached only from PromptForPurchaseOrRestoreAdFree after Init has
    /// finished and the product was not found.
    /// </summary>
    private void PurchaseAdFree()
    {
        Successometer.Instance.Show("Purchasing");
       
        // isConsumable false means the Google store front tags the payload as non-consumable and
        // returns the validation result without consuming the purchase.
        this.StoreFront.PurchaseProduct(Application.platform == RuntimePlatform.IPhonePlayer ? _iosAdFreeProductID : _googleAdFreeProductID, (valid, status) => {
            HandleAdFreePurchaseResponse(valid, status);
            
            // Analytics is recorded only when HandleAdFreePurchaseResponse has left
            // IsAdFreePurchased true, such as for statuses 1, 200 or -99 with a valid result.
            if (this.IsAdFreePurchased)
            {
                AnalyticsManager.Instance.TrackPurchase("IAP:Purchase:AdFree", 139);
            }

            this.IsCurrentlyPurchasing = false;
        }, false);
    }
    
    /// <summary>
    /// The consume request is fired without waiting for its result: the flag is cleared, success is
    /// shown and DidResetPurchase is raised straight away.
    /// </summary>
    public void ResetAdFree()
    {
        Init(() => {
            if (this.IsIAPAvailable)
            {
                Successometer.Instance.Show("Reseting");

                this.StoreFront.ConsumePurchase(Application.platform == RuntimePlatform.IPhonePlayer ? _iosAdFreeProductID : _googleAdFreeProductID, (valid, status) => {});

                this.IsAdFreePurchased = false;
            
                Successometer.Instance.SucceedAndHide("Purchase Reset");
                if (this.DidResetPurchase != null) this.DidResetPurchase();
            }
            else
            {
                Successometer.Instance.FailAndHide("Try again");
            }
        });
    }

    public void RestoreAdFree()
    {
        Init(() => {
            if (this.IsIAPAvailable)
            {
                Successometer.Instance.Show("Restoring...");
                this.IsCurrentlyPurchasing = true;
                
                // Only results for the iOS product ID reach the handler; results for any other
                // product ID are ignored.
                Action<string, bool, int> callback = (productID, valid, status) => {
                    if (productID == _iosAdFreeProductID)
                    {
                        HandleAdFreePurchaseResponse(valid, status);
                    }
                };

                // Runs once restoring ends. IAPGoogleStoreFront calls it at once with Fail and
                // never calls the per-product callback, so there this only hides the progress
                // display and clears the flag.
                Action<ModelResponse> completion = (response) => {
                    if (Successometer.Instance.isVisible) Successometer.Instance.Hide();
                    this.IsCurrentlyPurchasing = false;
                };
            
                this.StoreFront.RestorePurchases(callback, completion);
            }
            else
            {
                Successometer.Instance.FailAndHide("Try again");
            }
        });
    }
    
    /// <summary>
    /// Branches are tested in order and the first match wins. For example, (true, 404) fails the
    /// -1, success and -99 tests and takes the 4xx branch, while (false, 200) matches nothing
    /// earlier and reaches the final could-not-verify alert.
    /// </summary>
    private void HandleAdFreePurchaseResponse(bool valid, int status)
    {
        // Status -1 with an invalid result is what IAPGoogleStoreFront reports for a failed
        // purchase or an empty product ID.
        if (!valid && status == -1)
        {
            //do nothing, assume they hit cancel.
            if (Successometer.Instance.isVisible) Successometer.Instance.Hide();
        }
        else if (valid && (status == 1 || status == 200))
        {
            this.IsAdFreePurchased = true;    
            if (this.DidPurchase != null) this.DidPurchase();    

            if (status == 1)
            {
                if (Successometer.Instance.isVisible) Successometer.Instance.SucceedAndHide("Purchased");
            }
            else
            {            
                if (Successometer.Instance.isVisible) Successometer.Instance.SucceedAndHide("Purchased & Redeemed");
            }
        }
        else if (valid && status == -99)
        {
            this.IsAdFreePurchased = true;
            if (this.DidPurchase != null) this.DidPurchase();    

            if (Successometer.Instance.isVisible) Successometer.Instance.Hide();
            Alert.Instance.Show("Oops!", "This purchase has already been redeemed by another player. We've set your device to Ad Free for this Session.", "Ok", "Try Again", (index) => {
                // Index 1 is the second button, "Try Again"; on Android it revalidates the cached
                // purchase, on iPhone it restores, and on other platforms nothing happens.
                if (index == 1)
                {
                    if (Application.platform == RuntimePlatform.Android)
                    {
                        this.StoreFront.RedeemCachedPurchase((aValid, aStatus) => {
                            HandleAdFreePurchaseResponse(aValid, aStatus);
                        });
                    }
                    else if (Application.platform == RuntimePlatform.IPhonePlayer)
                    {
                        this.RestoreAdFree();
                    }
                }
            }, false);
        }
        else if (valid && status >= 400 && status < 500)
        {
            if (Successometer.Instance.isVisible) Successometer.Instance.Hide();
            if (this.DidError != null) this.DidError();
                
            Alert.Instance.Show("Purchase Error", "We couldn't redeem this purchase to your account. (Error:" + status + ")", "Ok", "Try Again", (index) => {
                if (index == 1)
                {
                    if (Application.platform == RuntimePlatform.Android)
                    {
                        this.StoreFront.RedeemCachedPurchase((aValid, aStatus) => {
                            HandleAdFreePurchaseResponse(aValid, aStatus);
                        });
                    }
                    else if (Application.platform == RuntimePlatform.IPhonePlayer)
                    {
                        this.RestoreAdFree();
                    }
                }
            }, false);
        }
        else if (valid && (status >= 500 && status < 600 || status == 0))
        {
            if (Successometer.Instance.isVisible) Successometer.Instance.Hide();
            if (this.DidError != null) this.DidError();

            Alert.Instance.Show("Purchase Error", "We couldn't reach our servers. Please try again later. (Error:" + status + ")", "Ok", (index) => {}, false);
        }
        else if (valid && status >= 21000)
        {
            if (Successometer.Instance.isVisible) Successometer.Instance.Hide();
            if (this.DidError != null) this.DidError();
                
            Alert.Instance.Show("Purchase Error", "We couldn't reach Apple's servers. Please try to restore later. (Error:" + status + ")", "Ok", (index) => {}, false);
        }
        else
        {
            if (Successometer.Instance.isVisible) Successometer.Instance.Hide();
            if (this.DidError != null) this.DidError();
                
            Alert.Instance.Show("Purchase Error", "We could not verify your purchase.", "Ok", "Try Again", (index) => {
                if (index == 1)
                {
                    if (Application.platform == RuntimePlatform.Android)
                    {
                        this.CheckForAdFree((isPurchased) => {});
                    }
                    else if (Application.platform == RuntimePlatform.IPhonePlayer)
                    {
                        this.RestoreAdFree();
                    }
                }
            }, false);
        }
    }
    
    /// <summary>
    /// Guests return at once with no prompt. Choosing "Yes" (index 1) revalidates the cached
    /// purchase on Android and restores on every other platform.
    /// </summary>
    public void AlertForAdFreeRedeption()
    {
        if (Session.Instance.IsGuest) return;
            
        if (Successometer.Instance.isVisible) Successometer.Instance.Hide();
        Alert.Instance.Show("Redeem Ad Free", "Would you like to redeem your Ad Free purchase for " + LocalUser.Instance.DisplayName + "? You may only attach this purchase to a single account. (See FAQ to read more about Ad Free accounts.)", "No", "Yes", (index) => {
            if (index == 1)
            {
                if (Application.platform == RuntimePlatform.Android)
                {
                    this.StoreFront.RedeemCachedPurchase((valid, status) => {
                        HandleAdFreePurchaseResponse(valid, status);
                    });
                }
                else
                {
                    RestoreAdFree();
                }
            }
        }, false);
    }
    
	/// <summary>
	/// Every call site picks the iOS ID only when Application.platform is IPhonePlayer, so Android,
	/// the editor and any other platform use this ID.
	/// </summary>
	private string _googleAdFreeProductID = "com.melvenex.domino.android.iap.no_ads";
	private string _iosAdFreeProductID    = "com.melvenex.domino.ios.iap.no_ads";
	
}
