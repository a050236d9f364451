/*
 * Base store contract: initializes with a success flag, fetches products, looks up prices and
 * purchases.
 */
using System;

public interface IAPStoreFront
{

  void Init(Action<bool> completion);

  void FetchProducts();

  string PriceForProductWithIdentifier(string identifier);

  void PurchaseProduct(string productID, Action<bool, int> completion, bool isConsumable = false);
}
