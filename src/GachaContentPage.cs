/*
 * Shows one gacha held in the user data repository as a page: a rotating banner, the draw or
 * purchase options, the pickup cards, and the handlers that call the server. SetReceivableData
 * stores the gacha, OnPreShow fetches currencies and items, and OnShowStart then builds the banner
 * indicators, the detail groups and the pickup list. Each detail group calls back into
 * OnSubmitDetail, which sends gachas of Type 1 to the OnExec draw flow and all other gachas to the
 * OnBuy deck purchase flow. Both flows share the isTask flag, which turns away a second request
 * while one is running. Banner auto-advance relies on one timer that is replaced on every page
 * change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets;
using Unity.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class GachaContentPage : PagePresenter, IRightNavigationParts, IHelpParts, IUpperSubTitleParts, IBgEffect, IBackButton, IDataReceiver
{
    [SerializeField]
    private GameObject _gacha;

    [SerializeField]
    private GameObject _deck;

    /// <summary>
    /// Three alternative layouts for the gacha detail area: DisplayDetail turns all of them off and
    /// then turns on index 1 for a three-digit product id, index 2 for a four-digit id, and index 0
    /// otherwise.
    /// </summary>
    [SerializeField]
    private GameObject[] _gachas;

    [SerializeField]
    private Button _list;

    [SerializeField]
    private Button _example;

    [SerializeField]
    private Button _recipe;

    [SerializeField]
    private GameObject _pickupRoot;

    /// <summary>
    /// Template cloned once per pickup card under _pickupRoot; each clone is set active after
    /// instantiation.
    /// </summary>
    [SerializeField]
    private GameObject _cardListItemPoroto;

    /// <summary>
    /// Canvas template instantiated each time a web view opens; OpenWebView destroys the clone when
    /// the view closes.
    /// </summary>
    [SerializeField]
    private GameObject _webviewCanvasProto;

    [SerializeField]
    private PagingView _pagingView;

    /// <summary>
    /// Template for one banner page indicator; DisplayBanner names each clone with its index so
    /// OnValueChanged can find it by name.
    /// </summary>
    [SerializeField]
    private GameObject _pageToggle;

    [SerializeField]
    private GameObject _pageParent;

    [SerializeField]
    private GameObject _mask;

    [SerializeField]
    private Camera _mainCamera;

    [SerializeField]
    private CanvasGroup _pageUI;

    [SerializeField]
    private GachaEffectController gachaEffectController;

    /// <summary>
    /// Receives the remaining-time text for the three-digit product id layout, while limit2 serves
    /// the four-digit layout.
    /// </summary>
    [SerializeField]
    private Text limit;

    [SerializeField]
    private Text limit2;

    /// <summary>
    /// The pending banner auto-advance subscription, or null before the first page change; it is
    /// disposed before a new one is created so that only one advance is ever pending.
    /// </summary>
    private IDisposable timer;

    /// <summary>
    /// Busy flag shared by OnExec and OnBuy: set while a draw or purchase dialog or request is in
    /// progress so that repeated taps do not start a second one.
    /// </summary>
    private bool isTask;

    /// <summary>
    /// The detail entries picked for the gacha layout, in the same order as the item groups they
    /// are bound to in DisplayDetail.
    /// </summary>
    private UserGachaDetailModel[] userGachaDetailModel;

    /// <summary>
    /// Wires the three buttons, and AddTo ties each subscription to this GameObject so the handlers
    /// go away when it is destroyed.
    /// </summary>
    private void Start()
    {
        _list.OnClickAsObservable().Subscribe(delegate
        {
            // Runs as a coroutine because the list needs a server round trip and a modal dialog
            // before it can finish.
            StartCoroutine(OnListTask());
        }).AddTo(base.gameObject);
        _example.OnClickAsObservable().Subscribe(delegate
        {
            OnExample();
        }).AddTo(base.gameObject);
        _recipe.OnClickAsObservable().Subscribe(delegate
        {
            // Opens a fixed external page in the system browser instead of the in-app web view.
            Application.OpenURL("https://appmedia.jp/revolve/904552");
        }).AddTo(base.gameObject);
    }

    /// <summary>
    /// Clears the busy flag whenever the component is disabled. Unity also stops the coroutines of
    /// a deactivated GameObject, which would otherwise leave the flag set and block every later
    /// draw or purchase.
    /// </summary>
    private void OnDisable()
    {
        isTask = false;
    }

    /// <summary>
    /// Fetches the full contents of the displayed product, stores them in the repository for the
    /// GachaContent dialog to read, and waits until the user closes that dialog.
    /// </summary>
    private IEnumerator OnListTask()
    {
        ObservableYieldInstruction<GachaDetailResponse> api = ObservableClient.Get<GachaDetailResponse>($"gachas/details/{SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.ProductId}");
        // The guard and the loading indicator cover only the request itself, so both are released
        // before DialogHandler can show an error dialog.
        using (GetGuardDisposable())
        {
            using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable())
            {
                yield return api;
            }
        }
        // DialogHandler runs after the scopes end; the result is used only when it reports no
        // error.
        yield return ObservableClient.DialogHandler(api);
        if (!api.HasError)
        {
            SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGachaContent = api.Result.Gachas;
            yield return SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.GachaContent).WaitForDecide();
            SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
        }
    }

    private void OnExample()
    {
        OpenWebView(SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.ComboPath);
    }

    /// <summary>
    /// The guard is taken before the view shows and is released only inside OnShouldClose, so the
    /// page stays guarded for as long as the web view is open.
    /// </summary>
    private void OpenWebView(string url)
    {
        GameObject gameObject = UnityEngine.Object.Instantiate(_webviewCanvasProto);
        UniWebView uniWebView = gameObject.GetComponentInChildren<UniWebView>();
        IDisposable guard = GetGuardDisposable();
        uniWebView.OnShouldClose += delegate
        {
            UnityEngine.Object.Destroy(gameObject);
            guard.Dispose();
            // Returning true lets the web view close once the cloned canvas has been destroyed and
            // the guard released.
            return true;
        };
        uniWebView.Load(url);
        uniWebView.Show();
    }

    /// <summary>
    /// Builds one paging element and one indicator toggle per rotating banner image, so both counts
    /// always match the length of RotatingBannerImgPath.
    /// </summary>
    private void DisplayBanner()
    {
        _pagingView.CreateElements(SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.RotatingBannerImgPath.Length);
        // Clears indicators from any earlier display so that the names begin again at
        // PageElement0. Destroy is deferred by Unity until the end of the frame.
        foreach (Transform item in _pageParent.transform)
        {
            UnityEngine.Object.Destroy(item.gameObject);
        }
        for (int i = 0; i < SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.RotatingBannerImgPath.Length; i++)
        {
            GameObject obj = UnityEngine.Object.Instantiate(_pageToggle);
            obj.name = $"PageElement" + i;
            obj.transform.SetParent(_pageParent.transform);
            obj.transform.localScale = Vector3.one;
            obj.transform.localPosition = Vector3.zero;
            obj.SetActive(value: true);
            // Only the first indicator starts on, matching the paging view's first page.
            if (i == 0)
            {
                obj.GetComponent<Toggle>().isOn = true;
            }
        }
    }

    /// <summary>
    /// Called on each banner page change. It restarts the 3-second countdown and marks the
    /// indicator whose name ends in the new page index; for example, pageIndex 2 turns on
    /// PageElement2 and turns off all the others.
    /// </summary>
    public void OnValueChanged(ScrollRectPaging page)
    {
        if (timer != null)
        {
            // Disposing the old subscription cancels its pending advance, so a manual swipe or
            // button press resets the countdown rather than adding a second timer.
            timer.Dispose();
        }
        foreach (Transform item in _pageParent.transform)
        {
            item.GetComponent<Toggle>().isOn = ((item.name == $"PageElement" + page.pageIndex) ? true : false);
        }
        OnBannerTimer();
    }

    /// <summary>
    /// Observable.Timer emits once, so this schedules a single NextPage after 3 seconds. The
    /// rotation continues only if the page change calls OnValueChanged again, and AddTo(this)
    /// cancels the timer when the component is destroyed.
    /// </summary>
    private void OnBannerTimer()
    {
        timer = (from l in Observable.Timer(TimeSpan.FromSeconds(3.0))
                 select l).Subscribe(delegate
                 {
                     _pagingView.NextPage();
                 }).AddTo(this);
    }

    public void OnClickNext()
    {
        _pagingView.NextPage();
    }

    public void OnClickPrev()
    {
        _pagingView.PrevPage();
    }

    /// <summary>
    /// Shows the gacha block or the deck block depending on Type, picks the entries to show, and
    /// binds each one to a detail item group with OnSubmitDetail as its submit callback.
    /// </summary>
    private void DisplayDetail(bool isDisplayGacha)
    {
        _gacha.SetActive(SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.Type == 1);
        _deck.SetActive(SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.Type == 2);
        if (SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.Type == 1)
        {
            GachaContentPageDetailItemGroup[] array = null;
            _gachas.ToList().ForEach(delegate (GameObject x)
            {
                x.SetActive(value: false);
            });
            // The layout depends on the number of decimal digits in ProductId: for example 123
            // gives case 3, 4567 gives case 4, and 12 or 12345 fall through to the default.
            switch (SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.ProductId.ToString().Length)
            {
                case 3:
                    {
                        _gachas[1].SetActive(value: true);
                        array = _gachas[1].GetComponentsInChildren<GachaContentPageDetailItemGroup>();
                        // The three-digit layout shows only the entries with IsRare 1 and ItemType
                        // 10.
                        IEnumerable<UserGachaDetailModel> source2 = from g in ((IEnumerable<UserGachaDetailModel>)SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.Details)
                                                                    where g.IsRare == 1 && g.ItemType == 10
                                                                    select g;
                        userGachaDetailModel = source2.ToArray();
                        DateTime dateTime = DateTime.Now;
                        // The remaining time is the parsed LimitDate minus the local clock. Under
                        // a full day, for example 5 h 30 min, Days is 0 and hours and minutes fill
                        // Gacha_LimitText2; at 2 days 3 hours the whole days alone (2) fill
                        // Gacha_LimitText1.
                        DateTime dateTime2 = DateTime.Parse(SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.LimitDate);
                        TimeSpan timeSpan = dateTime2 - dateTime;
                        if (timeSpan.Days == 0)
                        {
                            string str = $"{timeSpan.Hours}時間{timeSpan.Minutes}分";
                            limit.text = string.Format(SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("Gacha_LimitText2"), str);
                        }
                        else
                        {
                            limit.text = string.Format(SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("Gacha_LimitText1"), timeSpan.Days);
                        }
                        break;
                    }
                case 4:
                    {
                        _gachas[2].SetActive(value: true);
                        array = _gachas[2].GetComponentsInChildren<GachaContentPageDetailItemGroup>();
                        // Prefers entries with ItemType 21 and falls back to ItemType 1 entries
                        // only when no ItemType 21 entry exists.
                        if (SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.Details.Any((UserGachaDetailModel g) => g.ItemType == 21))
                        {
                            userGachaDetailModel = (from g in SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.Details
                                                    where g.ItemType == 21
                                                    select g).ToArray();
                        }
                        else if (SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.Details.Any((UserGachaDetailModel g) => g.ItemType == 1))
                        {
                            userGachaDetailModel = (from g in SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.Details
                                                    where g.ItemType == 1
                                                    select g).ToArray();
                        }
                        DateTime dateTime3 = DateTime.Now;
                        DateTime dateTime4 = DateTime.Parse(SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.LimitDate);
                        TimeSpan timeSpan2 = dateTime4 - dateTime3;
                        // The same countdown rule as the three-digit case, written to limit2 with
                        // the text keys Gacha_LimitText4 and Gacha_LimitText3.
                        if (timeSpan2.Days == 0)
                        {
                            string str2 = $"{timeSpan2.Hours}時間{timeSpan2.Minutes}分";
                            limit2.text = string.Format(SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("Gacha_LimitText4"), str2);
                        }
                        else
                        {
                            limit2.text = string.Format(SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("Gacha_LimitText3"), timeSpan2.Days);
                        }
                        break;
                    }
                default:
                    {
                        _gachas[0].SetActive(value: true);
                        array = _gachas[0].GetComponentsInChildren<GachaContentPageDetailItemGroup>();
                        // Normal (IsRare 0) and rare (IsRare 1) entries are each reduced the same
                        // way: if any ItemType 1 entry has at least one owned item, keep only
                        // those; otherwise keep the ItemType 21 entries. The normal entries come
                        // first in the result.
                        IEnumerable<UserGachaDetailModel> source = from g in SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.Details
                                                                   where g.IsRare == 0
                                                                   select g;
                        if (source.Any((UserGachaDetailModel g) => g.ItemType == 1 && g.GetUserItemNum() >= 1))
                        {
                            // These queries are deferred, so GetUserItemNum is evaluated again
                            // when ToArray runs at the Concat below.
                            source = from g in source
                                     where g.ItemType == 1 && g.GetUserItemNum() >= 1
                                     select g;
                        }
                        else
                        {
                            source = from g in source
                                     where g.ItemType == 21
                                     select g;
                        }
                        IEnumerable<UserGachaDetailModel> source3 = from g in SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.Details
                                                                    where g.IsRare == 1
                                                                    select g;
                        if (source3.Any((UserGachaDetailModel g) => g.ItemType == 1 && g.GetUserItemNum() >= 1))
                        {
                            source3 = from g in source3
                                      where g.ItemType == 1 && g.GetUserItemNum() >= 1
                                      select g;
                        }
                        else
                        {
                            source3 = from g in source3
                                      where g.ItemType == 21
                                      select g;
                        }
                        userGachaDetailModel = source.Concat(source3).ToArray();
                        break;
                    }
            }
            // Each group receives its own index together with the whole selected array, so group i
            // shows entry i and calls OnSubmitDetail when it is submitted.
            for (int i = 0; i < userGachaDetailModel.Length; i++)
            {
                array[i].SetInformation(i, OnSubmitDetail, userGachaDetailModel);
            }
            return;
        }
        // Deck gachas skip the filtering and bind every detail entry in order to the groups under
        // _deck.
        GachaContentPageDetailItemGroup[] componentsInChildren = _deck.GetComponentsInChildren<GachaContentPageDetailItemGroup>();
        for (int j = 0; j < SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.Details.Length; j++)
        {
            componentsInChildren[j].SetInformation(j, OnSubmitDetail, SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.Details);
        }
    }

    /// <summary>
    /// Rebuilds the pickup card list. Only active descendants are destroyed, so an inactive
    /// template kept under the root survives the rebuild.
    /// </summary>
    private void DisplayFeature()
    {
        (from x in _pickupRoot.Descendants()
         where x.activeSelf
         select x).Destroy(true, true);
        foreach (MasterCardModel item in from x in SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.PickupCards
                                         select SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterCards.First((MasterCardModel t) => t.CardId == x))
        {
            GameObject gameObject = UnityEngine.Object.Instantiate(_cardListItemPoroto, _pickupRoot.transform);
            gameObject.SetActive(value: true);
            // The pickup cards are display only, so their buttons are disabled.
            gameObject.GetComponent<CardItemScrollable>().SetInformation(item, CardItemBase.DisplayType.GachaContentPickup, isDisableButton: true);
        }
    }

    /// <summary>
    /// Submit callback from the detail groups. Entries with Enable other than 1 are ignored, and
    /// the rest go to the draw flow for Type 1 or to the deck purchase flow.
    /// </summary>
    private void OnSubmitDetail(int detailsIndex, bool isExecOnce, UserGachaDetailModel model)
    {
        if (model.Enable == 1)
        {
            if (SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.Type == 1)
            {
                StartCoroutine(OnExec(model, isExecOnce));
            }
            else
            {
                StartCoroutine(OnBuy(model, isExecOnce));
            }
        }
    }

    /// <summary>
    /// Draw flow: works out the owned count and confirm text, checks the balance, asks for
    /// confirmation, calls the exec endpoint, refreshes currencies, updates the draw counter, opens
    /// the card list page and plays the draw effect.
    /// </summary>
    private IEnumerator OnExec(UserGachaDetailModel model, bool isExecOnce)
    {
        if (!isTask)
        {
            int itemCount = 0;
            string confirmText = string.Empty;
            // A three-digit GachaId counts the owned currency entries of Type 10. Otherwise an
            // ItemType 21 entry counts the Type 21 currency and any other entry counts the owned
            // item number and uses the ticket wording.
            switch (model.GachaId.ToString().Length)
            {
                case 3:
                    itemCount = (from x in SingletonMonoBehaviour<UserDataRepository>.Instance.currencies
                                 where x.Type == 10
                                 select x).Sum((UserCurrencyModel x) => x.Num);
                    confirmText = SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("DialogText_GachaConfirm");
                    break;
                default:
                    if (model.ItemType == 21)
                    {
                        itemCount = (from x in SingletonMonoBehaviour<UserDataRepository>.Instance.currencies
                                     where x.Type == 21
                                     select x).Sum((UserCurrencyModel x) => x.Num);
                        confirmText = SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("DialogText_GachaConfirm");
                    }
                    else
                    {
                        itemCount = model.GetUserItemNum();
                        confirmText = SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("DialogText_GachaConfirmTicket");
                    }
                    break;
            }
            isTask = true;
            // The cost is Num times the number of draws: for example, with Num 5 a single draw
            // costs 5, and with GetMaxExecDrawNumber of 10 a multi draw costs 50.
            int userItemCount = model.Num * ((!isExecOnce) ? model.GetMaxExecDrawNumber() : 1);
            // The shortage check applies only when UseCurrencyItem is true; a Yes on the dialog
            // opens the shop on top of this page.
            if (model.UseCurrencyItem() && model.GetUserItemNum() < userItemCount)
            {
                DialogPresenter dialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.Double, new DoubleDialogData
                {
                    text = SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("DialogText_NotEnoughCurrency")
                });
                yield return dialog.WaitForDecide();
                SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
                if (dialog.decisionType == DecisionType.Yes)
                {
                    SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.ShopTop, isAdditive: true);
                }
                isTask = false;
            }
            else
            {
                DialogPresenter dialog2 = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.Double, new DoubleDialogData
                {
                    text = string.Format(confirmText, itemCount, itemCount - userItemCount)
                });
                yield return dialog2.WaitForDecide();
                SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
                if (dialog2.decisionType == DecisionType.No)
                {
                    isTask = false;
                }
                else
                {
                    CardListPageData cardlistData = new CardListPageData();
                    // The draw count in the URL matches the one used for userItemCount: 1 for a
                    // single draw, GetMaxExecDrawNumber otherwise.
                    ObservableYieldInstruction<GachaExecResponse> api = ObservableClient.Get<GachaExecResponse>($"gachas/exec/{model.Id}/{(isExecOnce ? 1 : model.GetMaxExecDrawNumber())}");
                    using (GetGuardDisposable())
                    {
                        using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable())
                        {
                            yield return api;
                        }
                    }
                    yield return ObservableClient.DialogHandler(api);
                    if (api.HasError)
                    {
                        isTask = false;
                    }
                    else
                    {
                        // Currencies are fetched again after a successful draw so the repository
                        // balance reflects the server's deduction.
                        ObservableYieldInstruction<CurrencyResponse> currenciesApi = ObservableClient.Get<CurrencyResponse>("currencies");
                        using (GetGuardDisposable())
                        {
                            using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable())
                            {
                                yield return currenciesApi;
                            }
                        }
                        yield return ObservableClient.DialogHandler(currenciesApi);
                        if (currenciesApi.HasError)
                        {
                            isTask = false;
                        }
                        else
                        {
                            cardlistData.displayType = CardListPage.DisplayType.GachaResult;
                            cardlistData.gachaResults = api.Result.Gachas;
                            SingletonMonoBehaviour<UserDataRepository>.Instance.currencies = currenciesApi.Result.Currencies;
                            // Counts down the draws left in the current cycle and resets it to the
                            // maximum once it reaches zero or below: for example 3 left minus a
                            // 10-draw gives -7, which resets to 10.
                            model.ExecDrawNumber -= (isExecOnce ? 1 : model.GetMaxExecDrawNumber());
                            if (model.ExecDrawNumber <= 0)
                            {
                                model.ExecDrawNumber = model.GetMaxExecDrawNumber();
                            }
                            // Three- and four-digit GachaIds open the result list on top of this
                            // page, while every other id replaces the current page.
                            switch (model.GachaId.ToString().Length)
                            {
                                case 3:
                                case 4:
                                    SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.CardList, isAdditive: true, cardlistData);
                                    break;
                                default:
                                    SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.CardList, isAdditive: false, cardlistData);
                                    break;
                            }
                            // The effect is awaited so this coroutine ends only after the effect
                            // callback has restored the camera and the music.
                            yield return StartCoroutine(GachaEffect(api.Result.Gachas, model.IsRare));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Plays the draw animation for the results: it switches music, hides the main camera, shows
    /// the effect and mask, and waits until the controller's completion callback reverses each of
    /// those steps.
    /// </summary>
    private IEnumerator GachaEffect(UserGachaResultModel[] models, int isRare)
    {
        SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlayBgm("BGM_23", true);
        _mainCamera.enabled = false;
        gachaEffectController.gameObject.SetActive(value: true);
        _mask.SetActive(value: true);
        bool isEnd = false;
        // One order entry per result, each holding the master card of that result.
        GachaEffectOrderData[] datas = new GachaEffectOrderData[models.Length];
        for (int i = 0; i < models.Length; i++)
        {
            datas[i].cardModel = models[i].GetCardMaster();
        }
        // The flag passed to the controller is true when the drawn entry is not rare (isRare 0).
        gachaEffectController.RunGacha(datas, isRare == 0, delegate
        {
            isEnd = true;
            _mask.SetActive(value: false);
            gachaEffectController.gameObject.SetActive(value: false);
            SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlayBgm("BGM_21", true);
            _mainCamera.enabled = true;
        });
        // Yields every frame until the completion callback sets isEnd.
        yield return new WaitWhile(() => !isEnd);
    }

    /// <summary>
    /// Deck purchase flow: checks the balance, confirms, calls the buy endpoint, raises the local
    /// deck count, refreshes currencies, optionally assigns the reward sleeve to the new deck, and
    /// offers to open the deck page.
    /// </summary>
    private IEnumerator OnBuy(UserGachaDetailModel model, bool isExecOnce)
    {
        // Returns at once if another draw or purchase is running; every early exit below clears
        // the flag before it returns.
        if (isTask)
        {
            yield break;
        }
        isTask = true;
        if (model.Enable != 1)
        {
            isTask = false;
            yield break;
        }
        // Unlike the draw flow, the cost here is a single Num with no draw multiplier.
        if (model.UseCurrencyItem() && model.GetUserItemNum() < model.Num)
        {
            DialogPresenter dialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.Double, new DoubleDialogData
            {
                text = SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("DialogText_NotEnoughCurrency")
            });
            yield return dialog.WaitForDecide();
            SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
            if (dialog.decisionType == DecisionType.Yes)
            {
                SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.ShopTop, isAdditive: true);
            }
            isTask = false;
            yield break;
        }
        // The confirmation shows the current total of Type 21 currency entries.
        int gem = (from x in SingletonMonoBehaviour<UserDataRepository>.Instance.currencies
                   where x.Type == 21
                   select x).Sum((UserCurrencyModel x) => x.Num);
        DialogPresenter confirm = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.Double, new DoubleDialogData
        {
            text = string.Format(SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("DialogText_DeckConfirm"), gem)
        });
        yield return confirm.WaitForDecide();
        SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
        if (confirm.decisionType == DecisionType.No)
        {
            isTask = false;
            yield break;
        }
        ObservableYieldInstruction<GachaBuyResponse> gachaApi = ObservableClient.Get<GachaBuyResponse>($"gachas/buy/{SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.ProductId}");
        using (GetGuardDisposable())
        {
            using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable())
            {
                yield return gachaApi;
            }
        }
        yield return ObservableClient.DialogHandler(gachaApi);
        if (gachaApi.HasError)
        {
            isTask = false;
            yield break;
        }
        // The local deck count is raised only after the purchase succeeds, and the new value
        // becomes the number of the deck that receives the sleeve below.
        SingletonMonoBehaviour<UserDataRepository>.Instance.common.MaxDeckNum++;
        ObservableYieldInstruction<CurrencyResponse> currenciesApi = ObservableClient.Get<CurrencyResponse>("currencies");
        using (GetGuardDisposable())
        {
            using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable())
            {
                yield return currenciesApi;
                // The one-second wait stays inside the loading scope, so the loading indicator
                // stays visible for that extra second.
                yield return new WaitForSeconds(1f);
            }
        }
        yield return ObservableClient.DialogHandler(currenciesApi);
        if (currenciesApi.HasError)
        {
            isTask = false;
            yield break;
        }
        SingletonMonoBehaviour<UserDataRepository>.Instance.currencies = currenciesApi.Result.Currencies;
        // Marks the entry as bought, so OnSubmitDetail ignores any later taps on it.
        model.Enable = 0;
        // The sleeve request is sent only when the gacha has a Reward whose ItemId is not 0, and
        // it posts that id as sleeve_id to the new deck's number.
        if (SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.Reward != null && SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.Reward.ItemId != 0)
        {
            ObservableYieldInstruction<DefaultResponse> api = ObservableClient.Post<DefaultResponse>(string.Format("decks/{0}", SingletonMonoBehaviour<UserDataRepository>.Instance.common.MaxDeckNum), new Dictionary<string, string>
            {
                {
                    "sleeve_id",
                    SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.Reward.ItemId.ToString()
                }
            });
            using (GetGuardDisposable())
            {
                using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable())
                {
                    yield return api;
                }
            }
            yield return ObservableClient.DialogHandler(api);
            if (api.HasError)
            {
                isTask = false;
                yield break;
            }
        }
        DialogPresenter dialogDeck = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.Double, new DoubleDialogData
        {
            text = SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("DialogText_DeckCheck")
        });
        yield return dialogDeck.WaitForDecide();
        SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
        if (dialogDeck.decisionType == DecisionType.Yes)
        {
            SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.DeckTop, isAdditive: true);
        }
        else
        {
            // Declining the deck page redraws the detail groups so they reflect the entry's new
            // Enable state, then accepts new requests.
            DisplayDetail(SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.Type == 1);
            isTask = false;
        }
    }

    /// <summary>
    /// Loads currencies together with items before the page shows, so the balance checks and
    /// GetUserItemNum read current data.
    /// </summary>
    public override IEnumerator OnPreShow()
    {
        ObservableYieldInstruction<CurrencyResponse> api = ObservableClient.Get<CurrencyResponse>("currencies?embed=items", true);
        yield return api;
        SingletonMonoBehaviour<UserDataRepository>.Instance.currencies = api.Result.Currencies;
        SingletonMonoBehaviour<UserDataRepository>.Instance.items = api.Result.Items;
    }

    /// <summary>
    /// The order of these calls does not matter among themselves, but each one reads
    /// displayingGacha, which must already be set by SetReceivableData.
    /// </summary>
    protected override void OnShowStart()
    {
        base.OnShowStart();
        DisplayBanner();
        DisplayDetail(SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.Type == 1);
        DisplayFeature();
        // The list button label depends on Type: one text for gacha contents and another for deck
        // contents.
        _list.GetComponentInChildren<Text>().text = ((SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.Type == 1) ? "ガチャ内容一覧" : "デッキ内容一覧");
    }

    public override IEnumerator OnShowAwake()
    {
        yield return base.OnShowAwake();
        // Plays the same track that GachaEffect restores once a draw animation finishes.
        SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlayBgm("BGM_21", true);
    }

    string IRightNavigationParts.GetTitle()
    {
        return SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("Title_Gacha");
    }

    /// <summary>
    /// Opens a different section of the help page for Type 1 gachas than for all others.
    /// </summary>
    void IHelpParts.OnHelp()
    {
        if (SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.Type == 1)
        {
            Application.OpenURL("http://game-help.example/webview/help/gacha.html#sub01");
        }
        else
        {
            Application.OpenURL("http://game-help.example/webview/help/gacha.html#sub02");
        }
    }

    string IUpperSubTitleParts.GetSubTitle()
    {
        return SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.Name;
    }

    BgEffectParts.ColorCategory IBgEffect.GetBgColor()
    {
        return BgEffectParts.ColorCategory.Blue;
    }

    void IBackButton.OnBack()
    {
        SingletonMonoBehaviour<UIManager>.Instance.HidePage();
    }

    /// <summary>
    /// Stores the incoming gacha in the shared repository, and every display and purchase step on
    /// this page reads it from there. With the as cast, data of any other type yields null here.
    /// </summary>
    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha = (data as GachaContentPageData).gachaModel;
    }
}
