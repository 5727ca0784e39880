using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Card power-up: the base card from the page data above the list of material cards. A material
/// dragged onto the base card is picked; the power-up button sends the base card and the picked
/// materials, and the card it makes is shown after the effect.
/// </summary>
public class CardPowerupPage : PagePresenter, IBackButton, IDataReceiver
{
    [SerializeField]
    private CardItemBase _baseCard;
    [SerializeField]
    private InfiniteScrollEx _scroll;
    [SerializeField]
    private Button _powerup;
    [SerializeField]
    private Animator _effect;
    [SerializeField]
    private CardItemBase _resultCard;

    /// <summary>
    /// Cards per list row.
    /// </summary>
    private const float ROW_ITEMS = 5f;

    /// <summary>
    /// Index in displayingMaterialCards of the material card being dragged.
    /// </summary>
    public int CardItemBaseIndex { get; set; }

    private void Start()
    {
        _baseCard.gameObject.AddComponent<ObservableDropTrigger>().OnDropAsObservable()
            .Where(_ => CardItemDraggable.droppableItem != null)
            .Subscribe(_ =>
            {
                SingletonMonoBehaviour<UserDataRepository>.Instance.displayingMaterialCards[CardItemBaseIndex].isSelected = true;
                RefreshMaterials();
            })
            .AddTo(gameObject);

        _powerup.OnClickAsObservable().Subscribe(_ => StartCoroutine(OnPowerupTask())).AddTo(gameObject);
    }

    private IEnumerator OnPowerupTask()
    {
        var repository = SingletonMonoBehaviour<UserDataRepository>.Instance;
        var data = new Dictionary<string, string>()
        {
            { "card_id", repository.displayingPowerupCard.CardId.ToString() },
            { "materials", string.Join(",", repository.displayingMaterialCards.Where(x => x.isSelected).Select(x => x.CardId.ToString()).ToArray()) },
        };

        var api = ObservableClient.Post<CardResponse>("cards/powerup", data);
        using (GetGuardDisposable())
        using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable())
        {
            yield return api;
        }

        yield return ObservableClient.DialogHandler(api);

        if (!api.HasError)
        {
            repository.cards = api.Result.Cards;
            var card = repository.cards.First(x => x.CardId == api.Result.PowerupCardId).GetCardMaster();
            using (GetGuardDisposable())
            {
                yield return PlayEffect(() =>
                {
                    _resultCard.gameObject.SetActive(true);
                    _resultCard.SetInformation(card, CardItemBase.DisplayType.CardPowerupResult, true);
                });
            }
        }
    }

    /// <summary>
    /// Plays the power-up effect once through, then calls back.
    /// </summary>
    private IEnumerator PlayEffect(PowerupEffectFinishCallBack callback)
    {
        _effect.gameObject.SetActive(true);
        _effect.Play("Powerup");
        yield return new WaitWhile(() => _effect.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f);
        _effect.gameObject.SetActive(false);
        callback();
    }

    private void RefreshMaterials()
    {
        _scroll.RefreshItems(Mathf.CeilToInt(SingletonMonoBehaviour<UserDataRepository>.Instance.displayingMaterialCards.Length / ROW_ITEMS));
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();

        // Every copy is a material of its own; the base card's own copy is not one.
        var repository = SingletonMonoBehaviour<UserDataRepository>.Instance;
        var baseCard = repository.displayingPowerupCard;
        repository.displayingMaterialCards = repository.cards
            .SelectMany(x => Enumerable.Repeat(x.CardId, x.CardId == baseCard.CardId ? baseCard.Num : x.Num))
            .Select(x => new EvolutionsCardModel { CardId = x, Num = 1 })
            .ToArray();

        _resultCard.gameObject.SetActive(false);
        _effect.gameObject.SetActive(false);
        _baseCard.SetInformation(baseCard, CardItemBase.DisplayType.CardPowerup);
        RefreshMaterials();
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
