/*
 * Runs in-app purchases through Unity IAP and settles each purchase with the game server before
 * finishing it. Initialize builds the product configuration from the default catalog and registers
 * this object as the store listener, and OnInitialized stores the controller that InitiatePurchase
 * needs. InitiatePurchase records the caller's callbacks, checks the controller, network and
 * product, and then starts the store purchase. ProcessPurchase leaves the transaction pending and
 * runs a coroutine that posts the receipt, refreshes currencies, and only then confirms the
 * purchase and reports completion.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Events;

/// <summary>
/// 内購入マネージャ
/// </summary>
public class PurchaseManager : SingletonMonoBehaviour<PurchaseManager>
    , IStoreListener
{
    /// <summary>
    /// Stays null until OnInitialized runs, and InitiatePurchase fails with PurchasingUnavailable
    /// while it is null.
    /// </summary>
    private IStoreController _controller;                                          // ストアコントローラ
    /// <summary>
    /// Each InitiatePurchase call overwrites both callbacks, so only the latest caller is notified,
    /// including by the server coroutine that ProcessPurchase starts.
    /// </summary>
    private UnityAction<Product> _onPurchaseCompleted;                             // 購入完了時コールバック
    private UnityAction<Product, PurchaseFailureReason> _onPurchaseFailed;         // 購入失敗時コールバック

    /// <summary>
    /// 秘密鍵抜き出し用
    /// </summary>
    [System.Serializable]
    public class Receipt
    {
        /// <summary>
        /// JsonUtility fills fields by matching names, so these names must match the keys of the
        /// receipt JSON that Unity IAP produces.
        /// </summary>
        public string Store;
        public string TransactionID;
        public string Payload;
    }

    /// <summary>
    /// 秘密鍵抜き出し用
    /// </summary>
    [System.Serializable]
    public class AndroidPayload
    {
        /// <summary>
        /// Read from the receipt's Payload string, which is itself JSON and is parsed a second
        /// time.
        /// </summary>
        public string json;
        public string signature;
    }

    // シーンを跨いで利用するオブジェクト
    protected override void Awake()
    {
        base.Awake();

        // The object survives scene loads, so a purchase that finishes after a scene change still
        // reaches the coroutine and callbacks.
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
    }

    /// <summary>
    /// 初期化終了時に呼ばれます。
    /// </summary>
    /// <param name="controller">コントローラ</param>
    /// <param name="extensions">拡張機能</param>
    public void OnInitialized(IStoreController controller,
                              IExtensionProvider extensions)
    {
        _controller = controller;
    }

    /// <summary>
    /// 初期化失敗時のコールバックです。
    /// インターネット接続がない場合にも呼ばれます。
    /// </summary>
    /// <param name="error">エラーメッセージ</param>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
    }

    /// <summary>
    /// 購入成功時のコールバックです。
    /// </summary>
    /// <param name="e">イベントメッセージ</param>
    /// <returns>次に行う処理</returns>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {

        // 特典アイテムを配る
        StartCoroutine(this.ConfirmPengingPurchase(e.purchasedProduct));

        // Pending leaves the store transaction open, and it is closed only when
        // ConfirmPengingPurchase calls ConfirmPendingPurchase after both server requests succeed.
        return PurchaseProcessingResult.Pending;
    }

    /// <summary>
    /// 購入失敗時のコールバックです。
    /// </summary>
    /// <param name="product">商品情報</param>
    /// <param name="reason">エラーメッセージ</param>
    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        _onPurchaseFailed(product, reason);
    }

    /// <summary>
    /// 初期化
    /// </summary>
    public void Initialize()
    {
        var catalog = ProductCatalog.LoadDefaultCatalog();
        var module = StandardPurchasingModule.Instance();
        var builder = ConfigurationBuilder.Instance(module);
        PopulateConfigurationBuilder(ref builder, catalog);
        // The result arrives asynchronously through OnInitialized or OnInitializeFailed, with this
        // object as the listener.
        UnityPurchasing.Initialize(this, builder);

    }


    // 有料アイテム購入
    public void InitiatePurchase(string productID
                                 , UnityAction<Product> onPurchaseCompleted
                                 , UnityAction<Product, PurchaseFailureReason> onPurchaseFailed)
    {
        _onPurchaseCompleted = onPurchaseCompleted;
        _onPurchaseFailed = onPurchaseFailed;

        // The callback gets a null product here, because no product lookup has been made yet.
        if (_controller == null)
        {
            SafeCallFailed(null, PurchaseFailureReason.PurchasingUnavailable);
            return;
        }

        // ネットワーク状態の収得
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            // オフラインである旨表示
            SafeCallFailed(null, PurchaseFailureReason.Unknown);
            return;
        }


        // WithID returns null for an ID that is not in the configured products, and the check
        // below handles that case.
        Product product = _controller.products.WithID(productID);

        if (product == null || !product.availableToPurchase)
        {

            SafeCallFailed(product, PurchaseFailureReason.ProductUnavailable);
            return;
        }

        // An exception from the store call is reported as Unknown and is not rethrown.
        try
        {
            _controller.InitiatePurchase(product);
        }
        catch (System.Exception)
        {
            SafeCallFailed(product, PurchaseFailureReason.Unknown);
        }
    }

    private void PopulateConfigurationBuilder(
        ref ConfigurationBuilder builder, ProductCatalog catalog)
    {
        foreach (var item in catalog.allProducts)
        {
            // When a catalog item has no store-specific IDs, ids stays null and the product is
            // added with its catalog ID alone.
            IDs ids = null;
            if (item.allStoreIDs.Count > 0)
            {
                ids = new IDs();
                foreach (var storeID in item.allStoreIDs)
                {
                    ids.Add(storeID.id, storeID.store);
                }
            }
            builder.AddProduct(item.id, item.type, ids);
        }
    }

    private IEnumerator ConfirmPengingPurchase(Product product)
    {
        Receipt receipt = JsonUtility.FromJson<Receipt>(product.receipt);
        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("product_id", product.definition.id);
        // The Payload string is parsed again to get the inner json and signature, which are sent
        // to the server as "json" and "sign".
        AndroidPayload payload = JsonUtility.FromJson<AndroidPayload>(receipt.Payload);
        data.Add("json", payload.json);
        data.Add("sign", payload.signature);
        var api = ObservableClient.Post<ShopCallbackResponse>("shops/callback", data, false);
        yield return api;

        // On a server error the purchase is not confirmed, so the store transaction stays pending.
        if (api.HasError)
        {
            SafeCallFailed(product, PurchaseFailureReason.Unknown);

            yield break;
        }

        var currenciesApi = ObservableClient.Get<CurrencyResponse>("currencies", false);
        yield return currenciesApi;

        // If the currency refresh fails, the coroutine stops without confirming the purchase and
        // without calling either callback.
        if (currenciesApi.HasError)
        {
            yield break;
        }
        // The purchase is confirmed only after the server accepted the receipt and new currencies
        // were fetched, and the local currencies are replaced before the completion callback runs.
        _controller.ConfirmPendingPurchase(product);
        UserDataRepository.Instance.currencies = currenciesApi.Result.Currencies;
        SafeCallCompleted(product);
    }

    private void SafeCallCompleted(Product product)
    {
        if (_onPurchaseCompleted != null)
        {
            _onPurchaseCompleted(product);
        }
    }

    /// <summary>
    /// Both helpers check for a null callback first, so the purchase flow continues even when a
    /// caller passed no callback.
    /// </summary>
    private void SafeCallFailed(Product product, PurchaseFailureReason reason)
    {
        if (_onPurchaseFailed != null)
        {
            _onPurchaseFailed(product, reason);
        }
    }
}
