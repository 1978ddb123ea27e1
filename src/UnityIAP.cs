/*
 * Wraps Unity IAP for consumable products through a singleton component that is created on first
 * use. InitializePurchasing registers the product ids and starts initialization. OnInitialized
 * stores the controller and extensions in static fields and runs the callbacks queued by OnReady.
 * BuyProductID allows one purchase at a time and stores the product id and callbacks;
 * ProcessPurchase or OnPurchaseFailed later use them. Restoring transactions runs only on iOS and
 * macOS players.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UnityEngine.Events;


internal class UnityIAP : MonoBehaviour, IStoreListener
{
    private static IStoreController m_StoreController;          // The Unity Purchasing system.
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.
 
    private static UnityIAP instance;
    /// <summary>
    /// Set when a purchase starts and cleared by ProcessPurchase or OnPurchaseFailed. While it is
    /// set, BuyProductID ignores new requests.
    /// </summary>
    private bool purchasing;
    private string purchasingProduct;
    private System.Action<string> successCallback;
    private System.Action errorCallback;
    private string[] productIds;

    /// <summary>
    /// Callbacks waiting for initialization. Both OnReady and OnInitialized change this list, so
    /// both lock on the list itself.
    /// </summary>
    static private List<System.Action> readylisteners = new List<System.Action>();

    public string[] ProductIds
    {
        get
        {
            return productIds;
        }
    }

    public static UnityIAP Instance 
    {
        get
        {
            if(instance == null)
            {
                GameObject g = new GameObject("UnityIAP");
                instance = g.AddComponent<UnityIAP>();
            }
            return instance;
        }
    }

    public void InitializePurchasing(string[] productIds)
    {
            // An empty id list, or a store that is already initialized, makes this call do
            // nothing, so an initialized store keeps its products.
            if (productIds.Length <= 0) return;

            if (IsInitialized()) return;
        
            this.productIds = productIds;

            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            foreach(string id in productIds)
            {
                builder.AddProduct(id, ProductType.Consumable);
            }
         
            // Initialization finishes asynchronously, through OnInitialized or OnInitializeFailed
            // on this instance.
            UnityPurchasing.Initialize(this, builder);
    }


    public bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    public void BuyProductID(string productId, System.Action<string> successCallback, System.Action errorCallback)
    {
        if (purchasing)
            return;
        if (IsInitialized())
        {
            Product product = m_StoreController.products.WithID(productId);

            // Unknown or unavailable products are only logged, and neither callback runs.
            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));

                this.successCallback = successCallback;
                this.errorCallback = errorCallback;
                this.purchasingProduct = productId;
                this.purchasing = true;

                m_StoreController.InitiatePurchase(product);
            }
            else
            {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        else
        {
            Debug.Log("BuyProductID FAIL. Not initialized.");
        }
    }

    public void RestorePurchases()
    {
        if (!IsInitialized())
        {
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("RestorePurchases started ...");

            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();

            apple.RestoreTransactions((bool result) =>
            {
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        }
        else
        {
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("OnInitialized: PASS");

        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;

        lock (readylisteners)
        {
            // The list is copied before the calls, so a listener that calls OnReady does not
            // change the list being enumerated. Because the controller is already set, such a call
            // runs at once.
            foreach (System.Action listener in readylisteners.ToArray())
            {
                if (listener != null) listener.Invoke();
            }
            readylisteners.Clear();
        }
        
    }


    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // Clears the busy flag whatever the product is. Only the product requested by BuyProductID
        // gets the success callback with its receipt and is marked complete; any other product is
        // left pending with the store.
        purchasing = false;
        if (this.purchasingProduct == args.purchasedProduct.definition.id)
        {            
            if (this.successCallback != null) this.successCallback.Invoke(args.purchasedProduct.receipt);
            return PurchaseProcessingResult.Complete;
        }
        else
        {
            return PurchaseProcessingResult.Pending;
        }
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
        purchasing = false;
        if (this.errorCallback != null) this.errorCallback.Invoke();
    }

    public static void OnReady(System.Action callback)
    {
        // The callback runs at once only if the singleton exists and is initialized; otherwise it
        // is queued. A null callback is ignored.
        if(instance == null || instance.IsInitialized() == false)
        {
            lock (readylisteners)
            {
                if(callback != null) readylisteners.Add(callback);
            }
        }
        else
        {
            if (callback != null) callback.Invoke();
        }
    }
}
