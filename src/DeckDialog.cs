/*
 * Shows one deck's summary: its name, its sleeve name, card counts per cost, race and element, and
 * a scrollable sleeve list. The deck index arrives through SetReceivableData and is reused by
 * OnShowStart, the detail button and ChangeSleeve. ChangeSleeve posts the new sleeve to the server
 * and updates the local deck and labels only when the request has no error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine.UI;
using Branch;
using UnityEngine;
using Unity.Linq;

public class DeckDialog : DialogPresenter, IBackButton, IDataReceiver
{
    [SerializeField]
    private Button _cancel;

    [SerializeField]
    private Button _detail;

    [SerializeField]
    private GameObject _costParent;
    [SerializeField]
    private GameObject _raceParent;
    [SerializeField]
    private GameObject _elementParent;
    [SerializeField]
    private Text _deckName;
    [SerializeField]
    private Text _cardSleeveName;
    [SerializeField]
    private InfiniteScrollEx _scroll;

    /// <summary>
    /// Index into UserDataRepository.Instance.decks, which must be set before the dialog is shown.
    /// </summary>
    public int _indexCache { get; private set; }

    private void Start()
    {
        _cancel.OnClickAsObservable()
            .Subscribe(_ =>
            {
                OnCancel();
            })
            .AddTo(gameObject);

        _detail.OnClickAsObservable()
            .Subscribe(_ =>
            {
                OnDetail();
            })
            .AddTo(gameObject);
    }

    private void SetNumber(GameObject parent, Dictionary<int, int> numDic, bool isIncludeZero)
    {
        // Text components are matched to keys by their position in the order Descendants() returns
        // them.
        var texts = parent.Descendants()
            .Select(x => x.GetComponent<Text>())
            .Where(x => x != null)
            .ToArray();

        for (var i = 0; i < texts.Length; i++)
        {
            // With isIncludeZero, text i shows key i; otherwise it shows key i+1, so the first
            // race text shows race 1. Keys with no cards show 0, and keys past the last text are
            // not shown.
            var key = isIncludeZero ? i : i + 1;
            var num = numDic.ContainsKey(key) ? numDic[key] : 0;
            texts[i].text = num.ToString();
        }
    }

    private void OnCancel()
    {
        _decisionType = DecisionType.No;
    }

    private void OnDetail()
    {
        UIManager.Instance.HideDialog();
        UIManager.Instance.ShowPage(Page.DeckDetail, true, new DeckDetailPageData
        {
            deckIndex = _indexCache
        });
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();

        var deck = UserDataRepository.Instance.decks[_indexCache];

        _deckName.text = deck.Name;
        _cardSleeveName.text = MasterDataRepository.Instance.master.MasterCardSleeves
            .Where(s => s.Id == deck.SleeveId)
            .FirstOrDefault()
            .Name;

        var userCards = deck.GetUserCardModels();

        // Each count is the sum of Num per group. Two entries of cost 3 with Num 2 and 1 put "3"
        // in the cost-3 text.
        SetNumber(_costParent, userCards.GroupBy(x => x.GetCardMaster().Cost).ToDictionary(x => x.Key, x => x.Sum(t => t.Num)), true);
        SetNumber(_raceParent, userCards.GroupBy(x => x.GetCardMaster().Race).ToDictionary(x => x.Key, x => x.Sum(t => t.Num)), false);
        SetNumber(_elementParent, userCards.GroupBy(x => x.GetCardMaster().Element).ToDictionary(x => x.Key, x => x.Sum(t => t.Num)), false);

        _scroll.RefreshItems(UserDataRepository.Instance.cardSleeves.Length);
        _scroll.ResetNormalizedPosition();
    }

    void IBackButton.OnBack()
    {
        OnCancel();
    }

    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        // data must be a DeckDialogData. Any other type makes the cast null, and reading deckIndex
        // then throws.
        this._indexCache = (data as DeckDialogData).deckIndex;
    }

    public IEnumerator ChangeSleeve(UserCardSleeveModel model)
    {
        var deckModel = UserDataRepository.Instance.decks[_indexCache];

        var data = new Dictionary<string, string>()
        {
            { "sleeve_id", model.SleeveId.ToString() }
        };

        var api = ObservableClient.Post<DefaultResponse>($"decks/{deckModel.DeckId}", data, false);
        // The guard and the loading overlay are held only while the request is pending, and both
        // are released before DialogHandler runs.
        using (GetGuardDisposable())
        {
            using (LoadingManager.Instance.GetLoadingDisposable())
            {
                yield return api;
            }
        }
        yield return ObservableClient.DialogHandler(api, false);

        // On error the local deck keeps its old sleeve and the labels are left unchanged.
        if (!api.HasError)
        {
            deckModel.SleeveId = model.SleeveId;
            _scroll.RefreshItems(UserDataRepository.Instance.cardSleeves.Length);
            _cardSleeveName.text = MasterDataRepository.Instance.master.MasterCardSleeves
                .Where(s => s.Id == deckModel.SleeveId)
                .FirstOrDefault()
                .Name;
        }
    }
}
