using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UnityEngine.Purchasing;

public class ShopContentPage : PagePresenter,
    IRightNavigationParts, IHelpParts, ILowerSubTitleParts, IBgEffect
{
    const int STONE_ID = 1001;

    [SerializeField]
    Button _notation;

    [SerializeField]
    Button _display;

    [SerializeField]
    InfiniteScrollEx _scroll;

    CompositeDisposable _disposableCache;
    UserShopModel purchaseCompletedModel;

    void Start ()
    {
        _notation
            .OnClickAsObservable ()
            .Subscribe (_ => OpenWebView ("http://game.example/webview/legal/tokutei.html"))
            .AddTo (gameObject);

        _display
            .OnClickAsObservable ()
            .Subscribe (_ => OpenWebView ("http://game.example/webview/legal/shikin.html"))
            .AddTo (gameObject);
    }

    [SerializeField]
    GameObject _webviewProto;

    void OpenWebView (string url)
    {
        var instance = Instantiate (_webviewProto);
        var webview = instance.GetComponentInChildren<UniWebView> ();

        var guard = GetGuardDisposable ();
        webview.OnShouldClose += (view) =>
        {
            Destroy (instance);
            guard.Dispose ();
            return true;
        };

        webview.Load (url);
        webview.Show ();
    }

    int GetPlatformType ()
    {
        #if UNITY_IOS && !UNITY_EDITOR
        return 2;
		#elif UNITY_ANDROID && !UNITY_EDITOR
		return 1;
		#else
		return 2;
        #endif
    }

    bool isStone;

    public IEnumerator Buy (UserShopModel model)
    {
        purchaseCompletedModel = model;
        isStone = model.Id == STONE_ID;

        string productId = string.Empty;
        using (GetGuardDisposable ())
        {
            var api = ObservableClient.Get<ShopBuyResponse> ($"shops/buy/{model.Id}/{GetPlatformType ()}");
            yield return api;
            yield return ObservableClient.DialogHandler (api);

            if (api.HasError)
            {
                yield break;
            }

            productId = api.Result.Shops;
        }

        _disposableCache = new CompositeDisposable ();
        _disposableCache.Add (GetGuardDisposable ());
        _disposableCache.Add (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable ());

        if (Configs.IsDevelop)
        {
            StartCoroutine (DebugPaymentTask (productId));
        }
        else
        {
            SingletonMonoBehaviour<PurchaseManager>.Instance.InitiatePurchase (productId, OnPurchaseCompleted, OnPurchaseFailed);
        }
    }

    IEnumerator DebugPaymentTask (string productId)
    {
        var data = new Dictionary<string, string> ()
        {
            { "product_id", productId }
        };
        var api = ObservableClient.Post<ShopCallbackResponse> ("shops/callback/1", data);
        yield return api;

        if (api.HasError)
        {
            yield break;
        }

        var currenciesApi = ObservableClient.Get<CurrencyResponse> ("currencies");
        yield return currenciesApi;

        if (currenciesApi.HasError)
        {
            yield break;
        }

        SingletonMonoBehaviour<UserDataRepository>.Instance.currencies = currenciesApi.Result.Currencies;

        _disposableCache.Dispose ();

        purchaseCompletedModel = null;

        StartCoroutine (DisplayUI ());
    }
    void OnPurchaseCompleted (Product product)
    {
        _disposableCache.Dispose ();

        if (purchaseCompletedModel == null)
        {
            return;
        }
        
        Debug.Log(product.metadata.isoCurrencyCode);

        if (!Configs.IsDevelop)
        {
            // af
            var param = new Dictionary<string, string> ()
                {
                    { "af_revenue", purchaseCompletedModel.Price.ToString () },
                    { "af_currency", product.metadata.isoCurrencyCode }
                };
            AppsflyerSettings.Purchase (param);
        }

        purchaseCompletedModel = null;

        StartCoroutine (DisplayUI ());
    }

    IEnumerator DisplayUI ()
    {
        yield return DialogHandler ("購入が完了しました。");

        // Refresh
        string birthbayString = PlayerPrefs.GetString ("prefix_playerprefs_birthday", string.Empty);
        var api = ObservableClient.Get<ShopResponse> ($"shops/{birthbayString}", true);
        yield return api;

        var list1 = api.Result.Shops.Where (x => x.Id.ToString ().Length == 4).ToArray ();
        var list2 = api.Result.Shops.Where (x => x.Id.ToString ().Length != 4).ToArray ();
        SingletonMonoBehaviour<UserDataRepository>.Instance.shops = list1.Concat (list2).ToArray ();
        // StoneのModel
        if (isStone)
        {
            var _model = new UserGetStoneModel ();
            _model.StoneId = api.Result.Shops.FirstOrDefault (x => x.Id == STONE_ID).Id;
            _model.Rest = api.Result.Shops.FirstOrDefault (x => x.Id == STONE_ID).StoneRestDay;
            _model.Items = api.Result.Shops.FirstOrDefault (x => x.Id == STONE_ID).StoneItems;
            if (_model.Rest < 30)
            {
                var dialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog (Dialog.MonthlyReward, new MonthlyRewardDialogData ()
                {
                    model = _model
                });
                yield return dialog.WaitForDecide ();
                SingletonMonoBehaviour<UIManager>.Instance.HideDialog ();
            }
        }
        isStone = false;

        Refresh ();
    }

    void OnPurchaseFailed (Product product, PurchaseFailureReason reason)
    {
        _disposableCache.Dispose ();

        StartCoroutine (DialogHandler ("購入に失敗しました。"));

        purchaseCompletedModel = null;
    }

    IEnumerator DialogHandler (string message)
    {
        var dialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog (Dialog.Single, new SingleDialogData ()
            {
                text = message
            });
        yield return dialog.WaitForDecide ();
        SingletonMonoBehaviour<UIManager>.Instance.HideDialog ();
    }

    void Refresh ()
    {
        isStone = false;
        purchaseCompletedModel = null;

        _scroll.RefreshItems (SingletonMonoBehaviour<UserDataRepository>.Instance.shops.Length);
        _scroll.ResetNormalizedPosition ();
    }

    public override IEnumerator OnPreShow ()
    {
        string birthbayString = PlayerPrefs.GetString ("prefix_playerprefs_birthday", string.Empty);
        var api = ObservableClient.Get<ShopResponse> ($"shops/{birthbayString}", true);

        yield return api;
        
        var list1 = api.Result.Shops.Where (x => x.Id.ToString ().Length == 4).ToArray ();
        var list2 = api.Result.Shops.Where (x => x.Id.ToString ().Length != 4).ToArray ();
        SingletonMonoBehaviour<UserDataRepository>.Instance.shops = list1.Concat (list2).ToArray ();
    }

    protected override void OnShowStart ()
    {
        base.OnShowStart ();

        Refresh ();
    }

    string IRightNavigationParts.GetTitle ()
    {
        return SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText ("Title_Shop");
    }

    void IHelpParts.OnHelp ()
    {
        Application.OpenURL ("http://game.example/webview/help/shop.html#sub01");
    }

    string ILowerSubTitleParts.GetSubTitle ()
    {
        return "夜光石購入";
    }

    BgEffectParts.ColorCategory IBgEffect.GetBgColor ()
    {
        return BgEffectParts.ColorCategory.Blue;
    }
}
