/*
 * Shows a card grid whose content follows the display type kept in UserDataRepository: the owned
 * cards, the power-up candidates, or gacha results handed in through SetReceivableData. OnPreShow
 * reads the type stored there and fetches cards unless gacha results are shown. OnShowStart then
 * calls Display, which sorts and filters into the repository's displaying arrays and sizes the
 * scroll in rows of ROW_ITEMS. The sort and filter buttons open the dialog and redisplay only when
 * it is confirmed.
 */
using System.Collections;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player's cards, the cards that can be powered up, or a gacha's results, in rows of cards;
/// the owned cards are sorted and filtered as the sort and filter dialog sets.
/// </summary>
public class CardListPage : PagePresenter, IBackButton, IDataReceiver
{
    public enum DisplayType
    {
        NORMAL,
        CardPowerupList,
        CardList,
        GachaResult,
    }

    [SerializeField]
    private InfiniteScrollEx _scroll;
    [SerializeField]
    private Button _sort;
    [SerializeField]
    private Button _filter;

    /// <summary>
    /// Cards per list row.
    /// </summary>
    private const float ROW_ITEMS = 5f;

    /// <summary>
    /// Starts empty rather than null, so the power-up list has an array to filter until OnPreShow
    /// fills it.
    /// </summary>
    private EvolutionsCardModel[] _evolutions = new EvolutionsCardModel[0];

    private void Start()
    {
        _sort.OnClickAsObservable().Subscribe(_ => StartCoroutine(OnSortFilterTask(SortFilterDialog.DisplayType.Sort))).AddTo(gameObject);
        _filter.OnClickAsObservable().Subscribe(_ => StartCoroutine(OnSortFilterTask(SortFilterDialog.DisplayType.Filter))).AddTo(gameObject);
    }

    private IEnumerator OnSortFilterTask(SortFilterDialog.DisplayType displayType)
    {
        var dialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.SortFilter, new SortFilterDialogData { displayType = displayType });
        yield return dialog.WaitForDecide();
        SingletonMonoBehaviour<UIManager>.Instance.HideDialog();

        // Only Yes redisplays; any other decision just closes the dialog. The scroll position is
        // kept here, unlike in OnShowStart.
        if (dialog.decisionType == DecisionType.Yes)
        {
            Display();
        }
    }

    /// <summary>
    /// The owned cards are read again on every show, so a power-up made meanwhile is seen.
    /// </summary>
    public override IEnumerator OnPreShow()
    {
        if (SingletonMonoBehaviour<UserDataRepository>.Instance.cardListPageDisplayType == DisplayType.GachaResult)
        {
            // Gacha results arrive through SetReceivableData, so nothing is fetched and the stored
            // cards stay as they were.
            yield break;
        }

        var api = ObservableClient.Get<CardResponse>("cards", true);
        yield return api;

        SingletonMonoBehaviour<UserDataRepository>.Instance.cards = api.Result.Cards;
        _evolutions = api.Result.Evolutions;
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();

        Display();
        // Reset after Display, so a reopened page starts at the top of the newly sized list.
        _scroll.ResetNormalizedPosition();
    }

    private void Display()
    {
        var repository = SingletonMonoBehaviour<UserDataRepository>.Instance;
        // Stays 0 for NORMAL, which shows no rows.
        var length = 0;
        switch (repository.cardListPageDisplayType)
        {
            case DisplayType.CardList:
                // Sort and filter act on the user models, and only then are the cards turned into
                // card masters for display.
                repository.displayingCards = SortFilter(repository.cards).Select(x => x.GetCardMaster()).ToArray();
                length = repository.displayingCards.Length;
                break;
            case DisplayType.CardPowerupList:
                repository.displayingEvolutionCards = SortFilter(_evolutions);
                length = repository.displayingEvolutionCards.Length;
                break;
            case DisplayType.GachaResult:
                // Gacha results are shown as stored, with no sort or filter.
                length = repository.displayingGachaResults.Length;
                break;
        }
        _sort.gameObject.SetActive(repository.cardListPageDisplayType != DisplayType.GachaResult);
        _filter.gameObject.SetActive(repository.cardListPageDisplayType != DisplayType.GachaResult);
        // Row count rounds up: 12 cards give 12 / 5 = 2.4, so 3 rows with two cells free; 10 cards
        // give exactly 2.
        _scroll.RefreshItems(Mathf.CeilToInt(length / ROW_ITEMS));
    }

    /// <summary>
    /// The cards that pass the filter, ordered by the sort category (ties by card id).
    /// </summary>
    private static T[] SortFilter<T>(T[] models) where T : UserCardModel
    {
        var repository = SingletonMonoBehaviour<UserDataRepository>.Instance;
        var filtered = models.Where(x => ModelsUtil.GetFilterResult(x, repository.displayFilter));
        var sorted = repository.displayOrderCategory == OrderCategory.Asc
            ? filtered.OrderBy(x => ModelsUtil.GetSortResult(x, repository.displaySortCategory))
            : filtered.OrderByDescending(x => ModelsUtil.GetSortResult(x, repository.displaySortCategory));
        // Ties go by CardId ascending whichever way the main key runs, so equal keys keep the same
        // order on every redisplay.
        return sorted.ThenBy(x => x.CardId).ToArray();
    }

    void IBackButton.OnBack()
    {
        SingletonMonoBehaviour<UIManager>.Instance.HidePage();
    }

    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        var pageData = data as CardListPageData;
        SingletonMonoBehaviour<UserDataRepository>.Instance.cardListPageDisplayType = pageData.displayType;
        SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGachaResults = pageData.gachaResults;
    }
}
