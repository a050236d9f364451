/*
 * Mobile in-app purchase store contract extending IAPStoreFront with purchase checks, fetching,
 * consuming, restoring, cached redemption and receipt validation, each reporting back through
 * callbacks.
 */
using System;

public interface IAPMobileStoreFront : IAPStoreFront
{

  void CheckProductForPurchase(string productID, Action<bool> completion);

  void FetchPurchases(string[] productIDs, Action<ModelResponse> completion);

  void ConsumePurchase(string productID, Action<bool, int> completion);

  void RestorePurchases(Action<string, bool, int> callback, Action<ModelResponse> completion);

  void RedeemCachedPurchase(Action<bool, int> callback);

  void ValidateReceiptForTransaction(object transaction, Action<bool, int> completion);
}
