/*
 * Wraps Unity IAP. It registers six consumable coin products and starts initialization with itself
 * as the listener. The controller and extension provider it receives go into static fields, so
 * every Purchaser instance shares them. BuyProductID starts a purchase only after initialization.
 * The store then calls either ProcessPurchase, which checks the receipt outside the editor and
 * reports the product id through purchaseSucceedAct, or OnPurchaseFailed, which calls
 * purchaseFailedAct.
 */
using UnityEngine;

using UnityEngine.Purchasing;

using UnityEngine.Purchasing.Security;


public class Purchaser : IStoreListener
{

    /// <summary>
    /// Static, so a second Purchaser sees an existing controller and Init skips re-initializing.
    /// </summary>
    public static IStoreController m_StoreController;

    public static IExtensionProvider m_StoreExtensionProvider;


    public System.Action<string> purchaseSucceedAct;

    public System.Action purchaseFailedAct;

    public void Init()
    {
        if (m_StoreController == null)
        {
            InitializePurchasing();
        }
    }


    public void InitializePurchasing()
    {

        if (IsInitialized())
        {
            return;
        }

        // 创建添加的商品类型
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        builder.AddProduct("com.talrezo.coin1", ProductType.Consumable);
        builder.AddProduct("com.talrezo.coin2", ProductType.Consumable);
        builder.AddProduct("com.talrezo.coin3", ProductType.Consumable);
        builder.AddProduct("com.talrezo.coin4", ProductType.Consumable);
        builder.AddProduct("com.talrezo.coin5", ProductType.Consumable);
        builder.AddProduct("com.talrezo.coin6", ProductType.Consumable);


        // Initialization is asynchronous. The result arrives later through OnInitialized or
        // OnInitializeFailed, and until then IsInitialized returns false.
        UnityPurchasing.Initialize(this, builder);
    }

    public bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    /// <summary>
    /// Built from the Google Play and Apple tangle data plus the app identifier. Validate throws
    /// IAPSecurityException when a receipt fails the check.
    /// </summary>
    private CrossPlatformValidator validator = new CrossPlatformValidator(
    GooglePlayTangle.Data(), AppleTangle.Data(),
    Application.identifier);


    public void BuyProductID(string productId)
    {
        if (IsInitialized())
        {
            Product product = m_StoreController.products.WithID(productId);
            // WithID returns null for an id that was not registered in InitializePurchasing.
            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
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
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("RestorePurchases started ...");
            IAppleExtensions apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            // The callback result only reports that restoring ran. Restored transactions are
            // delivered through ProcessPurchase.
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
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {

        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }


    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {

        // Defaults to true, so in the editor every purchase counts as valid without any receipt
        // check.
        bool validPurchase = true;

        if (!Application.isEditor)
        {
            try
            {
                var result = validator.Validate(args.purchasedProduct.receipt);
                Debug.Log("Receipt is valid. Contents:");
                foreach (IPurchaseReceipt productReceipt in result)
                {

                    Debug.Log(productReceipt.productID);
                    Debug.Log(productReceipt.purchaseDate);
                    Debug.Log(productReceipt.transactionID);
                }
            }
            catch (IAPSecurityException)
            {
                Debug.Log("Invalid receipt, not unlocking content");

                validPurchase = false;
            }
        }

        if (purchaseSucceedAct != null && validPurchase)
        {

            purchaseSucceedAct(args.purchasedProduct.definition.id);

        }

        // Every purchase is returned as Complete, even one with an invalid receipt or no success
        // callback set. The store finishes the transaction, but the content is not granted.
        return PurchaseProcessingResult.Complete;

    }


    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        if (purchaseFailedAct != null)
        {
            purchaseFailedAct();
        }

        // Logs the store-specific id rather than the product's definition id.
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
            product.definition.storeSpecificId, failureReason));
    }

}
