/*
 * Turns the Google billing plugin's event-based results into one callback per call. Each method
 * subscribes a success and a failure handler to GoogleIABManager's events and then starts the
 * request on GoogleIAB. A shared done lambda removes both handlers before calling the completion,
 * so each call answers once and leaves no handler behind. Init reports a bool; the other calls
 * report a NetworkStatus.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The Google billing calls that IAPManager makes, each answered once as a NetworkStatus.
/// </summary>
public class IAPWrapper
{
	const string LicenseKey = "YOUR_GOOGLE_PLAY_LICENSE_KEY";

	private static IAPWrapper _instance;
	private static object _syncRoot = new object();

	public List<GooglePurchase> PurchasedProducts = new List<GooglePurchase>();

	public static IAPWrapper Instance
	{
		get
		{
			if (_instance == null)
			{
				lock (_syncRoot)
				{
					if (_instance == null)
						_instance = new IAPWrapper();
				}
			}
			return _instance;
		}
	}

	public void Init(Action<bool> completion)
	{
		// Declared as null first so that done can unsubscribe them; the handlers are assigned only
		// once done exists.
		Action supported = null;
		Action<string> notSupported = null;
		Action<bool> done = (isSupported) => {
			GoogleIABManager.billingSupportedEvent -= supported;
			GoogleIABManager.billingNotSupportedEvent -= notSupported;
			completion(isSupported);
		};
		supported = () => done(true);
		notSupported = (error) => done(false);
		GoogleIABManager.billingSupportedEvent += supported;
		GoogleIABManager.billingNotSupportedEvent += notSupported;
		GoogleIAB.init(LicenseKey);
	}

	public void FetchPurchases(string[] productIDs, SuccessfulCompletionCallback completion)
	{
		Action<List<GooglePurchase>, List<GoogleSkuInfo>> succeeded = null;
		Action<string> failed = null;
		Action<NetworkStatus> done = (status) => {
			GoogleIABManager.queryInventorySucceededEvent -= succeeded;
			GoogleIABManager.queryInventoryFailedEvent -= failed;
			completion(status);
		};
		// PurchasedProducts is replaced before the completion runs, so the callback can read the
		// new list; the sku details are dropped.
		succeeded = (purchases, skus) => { PurchasedProducts = purchases; done(NetworkStatus.Success); };
		failed = (error) => done(NetworkStatus.Failed);
		GoogleIABManager.queryInventorySucceededEvent += succeeded;
		GoogleIABManager.queryInventoryFailedEvent += failed;
		GoogleIAB.queryInventory(productIDs);
	}

	public void PurchaseProduct(string productID, SuccessfulCompletionCallback completion)
	{
		Action<GooglePurchase> succeeded = null;
		Action<string, int> failed = null;
		Action<NetworkStatus> done = (status) => {
			GoogleIABManager.purchaseSucceededEvent -= succeeded;
			GoogleIABManager.purchaseFailedEvent -= failed;
			completion(status);
		};
		// A success event for a different product still ends this call, but as Failed.
		succeeded = (purchase) => done(purchase.productId == productID ? NetworkStatus.Success : NetworkStatus.Failed);
		failed = (error, response) => done(NetworkStatus.Failed);
		GoogleIABManager.purchaseSucceededEvent += succeeded;
		GoogleIABManager.purchaseFailedEvent += failed;
		GoogleIAB.purchaseProduct(productID, string.Empty);
	}

	public void ConsumePurchase(string productID, SuccessfulCompletionCallback completion)
	{
		Action<GooglePurchase> succeeded = null;
		Action<string> failed = null;
		Action<NetworkStatus> done = (status) => {
			GoogleIABManager.consumePurchaseSucceededEvent -= succeeded;
			GoogleIABManager.consumePurchaseFailedEvent -= failed;
			completion(status);
		};
		succeeded = (purchase) => done(NetworkStatus.Success);
		failed = (error) => done(NetworkStatus.Failed);
		GoogleIABManager.consumePurchaseSucceededEvent += succeeded;
		GoogleIABManager.consumePurchaseFailedEvent += failed;
		GoogleIAB.consumeProduct(productID);
	}
}
