/*
 * Shows the gacha top screen. OnPreShow fetches gachas, currencies and items and stores them in
 * UserDataRepository. OnShowStart then builds one page toggle for each gacha with a rotating
 * banner path, fills the scroll list for the stored display type and moves the tab group to match.
 * The display type lives in UserDataRepository: SetReceivableData, tab changes and DisplayScroll
 * write it, and OnShowStart and the help handler read it. Each change of banner page re-marks the
 * toggles and starts a three-second timer that turns to the next page.
 */
using DG.Tweening;
using MessagePack;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System;
using Assets;

/// <summary>
/// SetReceivableData copies displayType into UserDataRepository, where OnShowStart reads it.
/// </summary>
public class GachaTopPageData : ReceivableDataBase
{
    public GachaTopPage.DisplayType displayType;
}

public class GachaTopPage : PagePresenter, IRightNavigationParts, IHelpParts, IBgEffect, IDataReceiver
{
    /// <summary>
    /// Tab index 0 maps to Gacha and 1 to Deck, both in the cast in Start and in the Change call in
    /// OnShowStart.
    /// </summary>
    public enum DisplayType
    {
        Gacha,
        Deck
    }

    [SerializeField]
    private UI_TabGroup _tabGroup;
    [SerializeField]
    private InfiniteScrollEx _scroll;
    [SerializeField]
    private PagingView _pagingView;
    [SerializeField]
    private GameObject _pageToggle;
    [SerializeField]
    private GameObject _pageParent;

    /// <summary>
    /// Holds the pending auto-advance; OnValueChanged disposes it before scheduling the next one,
    /// so only the latest page change leads to a NextPage.
    /// </summary>
    IDisposable timer;

    private void Start()
    {
        _tabGroup.OnTabChanged = (arg1, arg2) =>
        {
            // The first handler argument is taken as the tab index and cast to DisplayType, so 1
            // becomes Deck.
            DisplayScroll((DisplayType)Enum.ToObject(typeof(DisplayType), arg1));
        };
    }

    private void DisplayBanner()
    {
        // Urlリストを作る
        var list = new List<string>();
        // Gachas whose MainRotatingBannerImgPath is null or empty are skipped, so the toggle count
        // follows the banner count, not the gacha count.
        list.AddRange(SingletonMonoBehaviour<UserDataRepository>.Instance.gachas.Where(x => !string.IsNullOrEmpty(x.MainRotatingBannerImgPath)).Select(x => x.MainRotatingBannerImgPath));

        //// 表示数を取って、インデックスのトグルを作る
        _pagingView.CreateElements(list.Count);

        //// 一旦全部破棄する
        foreach (Transform pageToggle in _pageParent.transform)
        {
            // Unity destroys objects at the end of the frame, so the old toggles are still
            // children while the new ones are added here.
            Destroy(pageToggle.gameObject);
        }

        //// もう一回作る
        for (int i = 0; i < list.Count; i++)
        {
            var element = Instantiate(_pageToggle);
            // Names run PageElement0, PageElement1 and so on; OnValueChanged finds the current
            // toggle by this name, so both formats must stay the same.
            element.name = string.Format($"PageElement" + i);
            // SetParent keeps the world transform by default, which is why scale and position are
            // reset right after.
            element.transform.SetParent(_pageParent.transform);
            element.transform.localScale = Vector3.one;
            element.transform.localPosition = Vector3.zero;
            element.SetActive(true);

            if (i == 0)
            {
                element.GetComponent<Toggle>().isOn = true;
            }
        }
    }

    public void OnValueChanged(ScrollRectPaging page)
    {
        // タイマーを破棄する
        if (timer != null)
        {
            timer.Dispose();
        }

        foreach (Transform pageToggle in _pageParent.transform)
        {
            // Only the toggle whose name ends in the current pageIndex is turned on, and every
            // other one is turned off.
            pageToggle.GetComponent<Toggle>().isOn = pageToggle.name == String.Format($"PageElement" + page.pageIndex) ? true : false;
        }

        // Every page change, including one made by the timer, schedules the next advance, which
        // keeps the banner turning every three seconds.
        OnBannerTimer();
    }

    private void OnBannerTimer()
    {
        // AddTo ties the subscription to this component, so it is disposed when the object is
        // destroyed.
        timer = Observable.Timer(System.TimeSpan.FromSeconds(3)).Subscribe(l =>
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

    private void DisplayScroll(DisplayType displayType)
    {
        // 表示を記憶しておく
        SingletonMonoBehaviour<UserDataRepository>.Instance.gachaTopPageDisplayType = displayType;

        // Type 1 gachas fill the Gacha tab and Type 2 the Deck tab; only the count is passed to
        // RefreshItems.
        if (displayType == DisplayType.Gacha)
        {
            // ガチャ
            _scroll.RefreshItems(
                SingletonMonoBehaviour<UserDataRepository>.Instance.gachas
                    .Where(x => x.Type == 1)
                    .Count());

            _scroll.ResetNormalizedPosition();
        }
        else
        {
            // 商品
            _scroll.RefreshItems(
                SingletonMonoBehaviour<UserDataRepository>.Instance.gachas
                    .Where(x => x.Type == 2)
                    .Count());

            _scroll.ResetNormalizedPosition();
        }
    }

    public override IEnumerator OnPreShow()
    {
        var api = ObservableClient.Get<GachaResponse>("gachas?embed=items,currencies", true);

        // Once the request finishes, gachas are stored sorted by ProductId descending, so 5, 3, 9
        // becomes 9, 5, 3; the banner list and both scroll lists read this order.
        yield return api;

        // 降順にして並び替える
        SingletonMonoBehaviour<UserDataRepository>.Instance.gachas = api.Result.Gachas
            .OrderByDescending(x => x.ProductId)
            .ToArray();

        SingletonMonoBehaviour<UserDataRepository>.Instance.currencies = api.Result.Currencies;
        SingletonMonoBehaviour<UserDataRepository>.Instance.items = api.Result.Items;
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();

        DisplayBanner();

        DisplayScroll(SingletonMonoBehaviour<UserDataRepository>.Instance.gachaTopPageDisplayType);
        // Index 0 for Gacha and 1 for anything else, matching the cast in Start.
        _tabGroup.Change(SingletonMonoBehaviour<UserDataRepository>.Instance.gachaTopPageDisplayType == DisplayType.Gacha ? 0 : 1);
    }

    public override IEnumerator OnShowAwake()
    {
        yield return base.OnShowAwake();

        SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlayBgm("BGM_21", true);
    }

    string IRightNavigationParts.GetTitle()
    {
        return SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("Title_Gacha");
    }

    void IHelpParts.OnHelp()
    {
        // The help page follows the stored display type: gacha help for Gacha, and the shop
        // section for anything else.
        if (SingletonMonoBehaviour<UserDataRepository>.Instance.gachaTopPageDisplayType == DisplayType.Gacha)
        {
            Application.OpenURL("http://help.example/webview/help/gacha.html");
        }
        else
        {
            Application.OpenURL("http://help.example/webview/help/shop.html#sub02");
        }
    }

    BgEffectParts.ColorCategory IBgEffect.GetBgColor()
    {
        return BgEffectParts.ColorCategory.Blue;
    }

    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        SingletonMonoBehaviour<UserDataRepository>.Instance.gachaTopPageDisplayType = (data as GachaTopPageData).displayType;
    }
}
