/*
 * Tracks, through a lazily created singleton, whether in-app billing is available and whether the
 * ad-removal product is owned. Each public operation first runs Init, which asks IAPWrapper for
 * availability and remembers the answer once it arrives. It then calls the wrapper and updates
 * IsAdFreePurchased only on NetworkStatus.Success before passing the status to the caller. When
 * billing is unavailable, every operation reports NetworkStatus.Failed without calling the fetch,
 * purchase or consume methods.
 */
using UnityEngine;
using System.Collections.Generic;

public class IAPManager 
{
    private static IAPManager _instance;
    public bool IsIAPAvailable;
    public bool IsAdFreePurchased;
    private bool _isInitialized;
    private string _adFreeProductID = "com.melvenex.domino.android.iap.no_ads";

    static private object _syncRoot = new object();
    public static IAPManager Instance 
    {
        get 
        {
            // Double-checked locking: the lock is taken only while no instance exists, and the
            // second check stops two threads from each creating one.
            if(_instance == null) 
            {
                lock(_syncRoot) 
                {
                    if(_instance == null) 
                    {
                        _instance = new IAPManager();
                    }
                }
            }
            return _instance;
        }
    }

    private void Init(System.Action completion) 
    {
        // Once initialized, the completion runs at once, on the caller's stack, and the wrapper is
        // not asked again.
        if (_isInitialized) {
            completion();
            return;
        }

        IAPWrapper.Instance.Init((bool isIAPAvailable) => {
            _isInitialized = true;
            if (isIAPAvailable) {
                IsIAPAvailable = true;
            } else {
                IsIAPAvailable = false;
            }
            completion();
        });

    }

    public void CheckForAdFree(SuccessfulCompletionCallback completion) 
    {
        Init(() => {
            if (IsIAPAvailable) {
                string[] productsToFetch = new string[]{ _adFreeProductID };
                IAPWrapper.Instance.FetchPurchases( productsToFetch, (NetworkStatus fetchStatus) => {
                    if (fetchStatus == NetworkStatus.Success) {
                        // A failed fetch leaves the previous value of the flag in place.
                        IsAdFreePurchased = IncludesAdFree(IAPWrapper.Instance.PurchasedProducts);
                    }
                    // The caller gets the fetch status whether or not it succeeded.
                    completion(fetchStatus);
                });

            } else {
                completion(NetworkStatus.Failed);
            }

        });
    }

    /// <summary>
    /// True only for an entry with the ad-free product ID in the Purchased state, so an empty list
    /// or a pending entry gives false.
    /// </summary>
    private bool IncludesAdFree(System.Collections.Generic.List<GooglePurchase> purchases) {
        foreach (GooglePurchase purchase in purchases) {
            if (purchase.productId == _adFreeProductID &&
                purchase.purchaseState == GooglePurchase.GooglePurchaseState.Purchased) {
                return true;
            }
        }
        return false;
    }


    public void PurchaseAdFree(SuccessfulCompletionCallback completion) 
    {

        Init(() => {
            if (IsIAPAvailable) {
                IAPWrapper.Instance.PurchaseProduct( _adFreeProductID, (status) => {
                    if (status == NetworkStatus.Success) {
                        // Reports the purchase as a business analytics event before the local flag
                        // is set.
                        GA.API.Business.NewEvent("IAP:Purchase:AdFree", "USD", 139);
                        IsAdFreePurchased = true;
                    }
                    completion(status);
                });

            } else {
                completion(NetworkStatus.Failed);
            }

        });

    }

    public void ConsumeAdFree(SuccessfulCompletionCallback completion) 
    {
        Init(() => {
            if (IsIAPAvailable) {
                IAPWrapper.Instance.ConsumePurchase( _adFreeProductID, (status) => {
                    if (status == NetworkStatus.Success) {
                        // A successful consume clears the local flag, so the next check or
                        // purchase starts from not owned.
                        IsAdFreePurchased = false;
                    }
                    completion(status);
                });
            } else {
                completion(NetworkStatus.Failed);
            }

        });
        
    }

}
