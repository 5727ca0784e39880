using UnityEngine;

/// <summary>
/// Card power-up: the base card from the page data above the list of material cards.
/// </summary>
public class CardPowerupPage : PagePresenter, IBackButton, IDataReceiver
{
    [SerializeField]
    private CardItemBase _baseCard;
    [SerializeField]
    private InfiniteScrollEx _scroll;

    /// <summary>
    /// Cards per list row.
    /// </summary>
    private const float ROW_ITEMS = 5f;

    /// <summary>
    /// Index in displayingMaterialCards of the material card being dragged.
    /// </summary>
    public int CardItemBaseIndex { get; set; }

    protected override void OnShowStart()
    {
        base.OnShowStart();

        var repository = SingletonMonoBehaviour<UserDataRepository>.Instance;
        _baseCard.SetInformation(repository.displayingPowerupCard, CardItemBase.DisplayType.CardPowerup);
        // No material list has been set until something fills it.
        _scroll.RefreshItems(Mathf.CeilToInt((repository.displayingMaterialCards ?? new EvolutionsCardModel[0]).Length / ROW_ITEMS));
    }

    void IBackButton.OnBack()
    {
        SingletonMonoBehaviour<UIManager>.Instance.HidePage();
    }

    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        SingletonMonoBehaviour<UserDataRepository>.Instance.displayingPowerupCard = (data as CardCardPowerupPageData).eCardModel;
    }
}
