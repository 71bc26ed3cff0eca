/*
 * Wraps Unity IAP for the paid characters and the coin doubler. The constructor registers every
 * purchasable player id from ResourceManager, plus "coindoubler", as non-consumable products, and
 * starts initialization with itself as the listener. Until OnInitialized stores the controller,
 * IAPAvailable is false and every lookup falls back: names return the id, prices return an empty
 * string, and purchases fail at once. Purchase keeps one pair of success and failure callbacks
 * from the calling controller, and ProcessPurchase or OnPurchaseFailed later call that pair.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;

// アプリ内課金: 有料のキャラクターとコインダブラー
public class InAppPurchase : IStoreListener
{
    IStoreController storeController;
    Action<string> onSucceeded;
    Action onFailed;

    public InAppPurchase()
    {
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        // Camera.main must already carry a ResourceManager when this object is constructed.
        foreach (string id in Camera.main.GetComponent<ResourceManager>().GetIdPlayersPurchased())
        {
            builder.AddProduct(id, ProductType.NonConsumable);
        }
        builder.AddProduct("coindoubler", ProductType.NonConsumable);
        UnityPurchasing.Initialize(this, builder);
    }

    public bool IAPAvailable()
    {
        return storeController != null;
    }

    public string GetCharacterName(string id)
    {
        Product product = GetProduct(id);
        // A product the store does not know, or a store that is not ready, shows the raw id
        // instead of a localized title.
        return product != null ? product.metadata.localizedTitle : id;
    }

    public string GetCharacterCost(string id)
    {
        return GetShopItemCost(id);
    }

    public string GetShopItemCost(string id)
    {
        Product product = GetProduct(id);
        return product != null ? product.metadata.localizedPriceString : string.Empty;
    }

    public void PurchaseCharacter(string id, CharacterSelectController controller)
    {
        Purchase(id, controller.SuccessPurchased, controller.FailedPurchased);
    }

    public void PurchaseShopItem(string id, CoinShopController controller)
    {
        Purchase(id, controller.SuccessPurchased, controller.FailedPurchased);
    }

    void Purchase(string id, Action<string> succeeded, Action failed)
    {
        // This fails synchronously when the store is not initialized or the id is unknown, and
        // leaves any stored callbacks untouched.
        if (GetProduct(id) == null)
        {
            failed();
            return;
        }
        // Only one pair of callbacks is kept, so starting a second purchase before the first one
        // answers replaces the first caller's handlers.
        onSucceeded = succeeded;
        onFailed = failed;
        storeController.InitiatePurchase(id);
    }

    Product GetProduct(string id)
    {
        return IAPAvailable() ? storeController.products.WithID(id) : null;
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        storeController = controller;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.LogWarning("IAP initialize failed: " + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        // The callback receives the product id, and returning Complete tells Unity IAP that the
        // purchase is handled and need not be delivered again.
        onSucceeded(e.purchasedProduct.definition.id);
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        Debug.Log("purchase failed: " + reason);
        onFailed();
    }
}
