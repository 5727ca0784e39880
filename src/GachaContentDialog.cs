/*
 * Lists the cards of UserDataRepository.displayingGachaContent in an infinite scroll, five per
 * row. A rate panel is added when that content has rate entries. The title, scroll height and rate
 * visibility all follow from whether rates are present. The scroll position is kept when the same
 * card array is shown again.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System;
using Layout;
using TMPro;
using Extensions;
using System.Linq;

public class GachaContentDialog : DialogPresenter, IBackButton
{
    /// <summary>
    /// The shorter scroll height leaves room for the rate panel; the taller one is used when rates
    /// are hidden.
    /// </summary>
    private const float UPPER_SCROLL_Y = 550.0f;
    private const float LOWER_SCROLL_Y = 720.0f;

    [SerializeField]
    private Text _title;
    [SerializeField]
    private InfiniteScrollEx _scroll;
    [SerializeField]
    private RectTransform _scrollRect;
    [SerializeField]
    private GameObject _rate;

    [SerializeField]
    private GameObject _normalRate;
    [SerializeField]
    private GameObject _rareRateTitle;
    [SerializeField]
    private Text[] _normal;
    [SerializeField]
    private Text[] _rare;

    [SerializeField]
    private Button _cancel;

    /// <summary>
    /// The last card array shown, kept only to compare by reference on the next show.
    /// </summary>
    private int[] cardList;

    private void Start()
    {
        _cancel.OnClickAsObservable().Subscribe(_ => OnCancel()).AddTo(gameObject);
    }

    private void OnCancel()
    {
        _decisionType = DecisionType.No;
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();
        //GachaAuthorityから画面を表示したのか、DeckTopから画面を表示したのかを判別
        bool isGacha = SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGachaContent.Rate.Length > 0;
        _title.text = isGacha ? "ガチャ内容一覧" : "構築済みデッキ内容一覧";
        // Row count is the card count divided by five, rounded up, e.g. 12 cards give 3 rows with
        // 2 in the last row.
        _scroll.RefreshItems(Mathf.CeilToInt(SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGachaContent.Cards.Length / 5f));

        //今まで描画した内容と違っていたらスクロール初期化
        if (cardList != SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGachaContent.Cards)
        {
            // The != compares array references, so only a different array instance resets the
            // scroll to its start. Showing the same array again keeps the player's place.
            _scroll.ResetNormalizedPosition();
            cardList = SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGachaContent.Cards;
        }
        _scrollRect.sizeDelta = new Vector2(_scrollRect.sizeDelta.x, isGacha ? UPPER_SCROLL_Y : LOWER_SCROLL_Y);
        //ガチャが渡されていたらレート表示
        _rate.SetActive(isGacha);
        if (isGacha)
        {
            
            // type is the number of digits in ProductId, e.g. 1234 gives 4. Three or four digits
            // hide the normal rates and the rare title; any other length shows them.
            var type = SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.ProductId.ToString().Length;
            switch (type)
            {
                case 3:
                case 4:
                    _rareRateTitle.SetActive(false);
                    _normalRate.SetActive(false);
                    break;
                default:
                    _normalRate.SetActive(true);
                    _rareRateTitle.SetActive(true);
                    // Normal rates come from the first Rate entry whose IsRare is not 1; First
                    // throws if no such entry exists.
                    _normal[0].text = SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGachaContent.Rate.First(x => x.IsRare != 1).Rare1 + "%";
                    _normal[1].text = SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGachaContent.Rate.First(x => x.IsRare != 1).Rare2 + "%";
                    _normal[2].text = SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGachaContent.Rate.First(x => x.IsRare != 1).Rare3 + "%";
                    _normal[3].text = SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGachaContent.Rate.First(x => x.IsRare != 1).Rare4 + "%";
                    break;
            }
            // Rare rates are filled for every gacha whatever the ProductId length, from the first
            // entry with IsRare 1, each shown with a trailing percent sign.
            _rare[0].text = SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGachaContent.Rate.First(x => x.IsRare == 1).Rare1 + "%";
            _rare[1].text = SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGachaContent.Rate.First(x => x.IsRare == 1).Rare2 + "%";
            _rare[2].text = SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGachaContent.Rate.First(x => x.IsRare == 1).Rare3 + "%";
            _rare[3].text = SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGachaContent.Rate.First(x => x.IsRare == 1).Rare4 + "%";
        }
    }
    void IBackButton.OnBack()
    {
        OnCancel();
    }
}
