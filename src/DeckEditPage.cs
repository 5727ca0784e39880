using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Free deck editing: cards move between the owned-card pool and a copy of the deck, by drag or by
/// the card detail dialog, and the save button sends the copy.
/// </summary>
public class DeckEditPage : PagePresenter, IBackButton, IDataReceiver
{
    [SerializeField]
    private InfiniteScrollEx _deckScroll;
    [SerializeField]
    private InfiniteScrollEx _cardScroll;
    [SerializeField]
    private CardItemDropAreaEditingDeck _deckArea;
    [SerializeField]
    private CardItemDropAreaEditingCard _listArea;
    [SerializeField]
    private Button _save;

    /// <summary>
    /// Cards per list row.
    /// </summary>
    private const float ROW_ITEMS = 5f;

    private int _deckIndex;

    private void Start()
    {
        this.ObserveEveryValueChanged(_ => CardItemDraggable.droppableItem != null)
            .ThrottleFrame(1)
            .Subscribe(x =>
            {
                _deckArea.gameObject.SetActive(x);
                _listArea.gameObject.SetActive(x);
            })
            .AddTo(gameObject);

        // A drop counts only when it comes from the other list.
        _deckArea.dropTrigger.OnDropAsObservable()
            .Where(_ => CardItemDraggable.droppableItemBase.GetComponentInParent<CardItemGroupEditingCard>() != null)
            .Subscribe(_ => OnDropDeck(CardItemDraggable.droppableItemBase.GetComponent<CardItemBase>().userModel.CardId))
            .AddTo(gameObject);

        _listArea.dropTrigger.OnDropAsObservable()
            .Where(_ => CardItemDraggable.droppableItemBase.GetComponentInParent<CardItemGroupEditingDeck>() != null)
            .Subscribe(_ => OnDropList(CardItemDraggable.droppableItemBase.GetComponent<CardItemBase>().userModel.CardId))
            .AddTo(gameObject);

        _save.OnClickAsObservable().Subscribe(_ => StartCoroutine(OnSaveTask())).AddTo(gameObject);
    }

    /// <summary>
    /// Moves one copy from the pool into the deck.
    /// </summary>
    public void OnDropDeck(int cardId)
    {
        if (!SingletonMonoBehaviour<UserDataRepository>.Instance.editingCards.Any(x => x.CardId == cardId))
        {
            return;
        }
        var ids = GetDeckCardIds();
        ids.Add(cardId.ToString());
        SetDeckCardIds(ids);
    }

    /// <summary>
    /// Moves one copy from the deck back to the pool.
    /// </summary>
    public void OnDropList(int cardId)
    {
        var ids = GetDeckCardIds();
        if (ids.Remove(cardId.ToString()))
        {
            SetDeckCardIds(ids);
        }
    }

    private List<string> GetDeckCardIds()
    {
        return (SingletonMonoBehaviour<UserDataRepository>.Instance.editingDeck.Decks ?? string.Empty)
            .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
    }

    private void SetDeckCardIds(List<string> ids)
    {
        SingletonMonoBehaviour<UserDataRepository>.Instance.editingDeck.SetCardIdString(string.Join(",", ids.ToArray()));
        Refresh();
    }

    /// <summary>
    /// The pool is the owned cards less the copies in the deck.
    /// </summary>
    private void Refresh()
    {
        var repository = SingletonMonoBehaviour<UserDataRepository>.Instance;
        var deckCards = repository.editingDeck.GetUserCardModels();
        repository.editingCards = repository.cards
            .Select(x => new UserCardModel { CardId = x.CardId, Num = x.Num - deckCards.Where(d => d.CardId == x.CardId).Sum(d => d.Num) })
            .Where(x => x.Num > 0)
            .ToArray();

        _deckScroll.RefreshItems(Mathf.CeilToInt(deckCards.Length / ROW_ITEMS));
        _cardScroll.RefreshItems(Mathf.CeilToInt(repository.editingCards.Length / ROW_ITEMS));
    }

    private IEnumerator OnSaveTask()
    {
        var repository = SingletonMonoBehaviour<UserDataRepository>.Instance;
        var data = new Dictionary<string, string>() { { "decks", repository.editingDeck.Decks } };

        var api = ObservableClient.Post<DefaultResponse>($"decks/{repository.editingDeck.DeckId}", data);
        using (GetGuardDisposable())
        using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable())
        {
            yield return api;
        }

        yield return ObservableClient.DialogHandler(api);

        if (!api.HasError)
        {
            repository.decks[_deckIndex].SetCardIdString(repository.editingDeck.Decks);
            SingletonMonoBehaviour<UIManager>.Instance.HidePage();
        }
    }

    /// <summary>
    /// The owned cards are read from the server, since the pool is made from them.
    /// </summary>
    public override IEnumerator OnPreShow()
    {
        var api = ObservableClient.Get<CardResponse>("cards", true);
        yield return api;

        SingletonMonoBehaviour<UserDataRepository>.Instance.cards = api.Result.Cards;
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();

        // Edits go to a copy, so leaving without saving keeps the deck as it was.
        var deck = SingletonMonoBehaviour<UserDataRepository>.Instance.decks[_deckIndex];
        SingletonMonoBehaviour<UserDataRepository>.Instance.editingDeck = new UserDeckModel
        {
            DeckId = deck.DeckId,
            Name = deck.Name,
            LeaderCardId = deck.LeaderCardId,
            SleeveId = deck.SleeveId,
            Decks = deck.Decks,
        };
        Refresh();
    }

    void IBackButton.OnBack()
    {
        SingletonMonoBehaviour<UIManager>.Instance.HidePage();
    }

    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        _deckIndex = (data as DeckEditPageData).deckIndex;
    }
}
