// Stand-in for Prime31's Google in-app billing plugin: answers unpaid (nothing owned, purchases fail).
using System;
using System.Collections.Generic;
using System.Linq;

public class GooglePurchase
{
	public enum GooglePurchaseState { Purchased }

	public string productId;
	public GooglePurchaseState purchaseState;
	public string developerPayload;
	public string originalJson;
}

public class GoogleSkuInfo
{
	public string productId;
	public string price;
}

public static class GoogleIABManager
{
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string, int> purchaseFailedEvent;
	public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;

	internal static void BillingSupported() { if (billingSupportedEvent != null) billingSupportedEvent(); }
	/// <summary>
	/// SKU details always come back as an empty list, so no prices are known.
	/// </summary>
	internal static void QueryInventorySucceeded(List<GooglePurchase> purchases) { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(purchases, new List<GoogleSkuInfo>()); }
	internal static void PurchaseFailed(string error, int response) { if (purchaseFailedEvent != null) purchaseFailedEvent(error, response); }
	internal static void ConsumeSucceeded(GooglePurchase purchase) { if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(purchase); }
	internal static void ConsumeFailed(string error) { if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(error); }
}

public static class GoogleIAB
{
	const int ResultError = 6, ResultItemAlreadyOwned = 7;

	static readonly Dictionary<string, GooglePurchase> _owned = new Dictionary<string, GooglePurchase>();

	public static void init(string publicKey)
	{
		// Billing is always reported as supported; the public key is ignored.
		BlankAd.Later(GoogleIABManager.BillingSupported);
	}

	public static void queryInventory(string[] skus)
	{
		UnityEngine.Handset.Show("billing inventory of " + string.Join(", ", skus));
		var purchases = _owned.Values.Where(p => skus.Contains(p.productId)).ToList();
		BlankAd.Later(() => GoogleIABManager.QueryInventorySucceeded(purchases));
	}

	public static void purchaseProduct(string sku, string developerPayload)
	{
		// Every purchase fails, with response 6, or 7 for an item in _owned;
		// purchaseSucceededEvent is never raised.
		bool owned = _owned.ContainsKey(sku);
		UnityEngine.Handset.Show("billing purchase of " + sku + (owned ? " refused: already owned" : " failed: not paid"));
		BlankAd.Later(() => GoogleIABManager.PurchaseFailed(owned ? "Item already owned" : "Purchase not paid", owned ? ResultItemAlreadyOwned : ResultError));
	}

	public static void consumeProduct(string sku)
	{
		GooglePurchase purchase;
		_owned.TryGetValue(sku, out purchase);
		_owned.Remove(sku);
		UnityEngine.Handset.Show("billing consume " + sku + (purchase != null ? "" : " failed: not owned"));
		BlankAd.Later(() => { if (purchase != null) GoogleIABManager.ConsumeSucceeded(purchase); else GoogleIABManager.ConsumeFailed("Item not owned"); });
	}
}
