/*
 * Shows one of the user's decks at a time and lets the user rename it, make it the active deck,
 * open it in the deck editor, auto-build it or change its leader card. OnPreShow reloads the deck
 * array from the server, SetReceivableData picks the starting index and OnShowStart renders it.
 * _indexCache is the shared position that every handler reads and DisplayDeck updates. Each server
 * change posts, waits under a guard disposable, lets DialogHandler report errors, and updates the
 * repository copy and the view only on success. The leader callback is attached to the card detail
 * dialog only while the page is shown.
 */
using System.Collections;
using System.Collections.Generic;
using UniRx;
using Unity.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Carries the starting deck position into the page; SetReceivableData copies deckIndex into
/// _indexCache before OnShowStart renders it.
/// </summary>
public class DeckDetailPageData : ReceivableDataBase
{
    public int deckIndex;
}

public class DeckDetailPage : PagePresenter, IRightNavigationParts, IHelpParts, IUpperSubTitleParts, IBackButton, IDataReceiver, IBgEffect
{
    [SerializeField]
    private Button _changeName;

    [SerializeField]
    private Button _left;

    [SerializeField]
    private Button _right;

    [SerializeField]
    private Button _use;

    [SerializeField]
    private Button _freeEdit;

    [SerializeField]
    private Button _autoEdit;

    [SerializeField]
    private GameObject _parent;

    [SerializeField]
    private GameObject _cardItemProto;

    [SerializeField]
    private Text _deckName;

    [SerializeField]
    private CardDetailDialog _dialog;

    /// <summary>
    /// Position in the UserDataRepository decks array of the deck on screen; the left and right
    /// buttons move it by one, and DisplayDeck ignores moves outside the array.
    /// </summary>
    private int _indexCache;

    /// <summary>
    /// Card item instances created by the last DisplayDeck call, destroyed and cleared before each
    /// redraw.
    /// </summary>
    private List<GameObject> _cardCache = new List<GameObject>();

    private void Start()
    {
        _changeName.OnClickAsObservable().Subscribe(_ =>
        {
            StartCoroutine(OnChangeNameTask());
        }).AddTo(gameObject);

        _left.OnClickAsObservable().Subscribe(_ =>
        {
            DisplayDeck(_indexCache - 1);
        }).AddTo(gameObject);

        _right.OnClickAsObservable().Subscribe(_ =>
        {
            DisplayDeck(_indexCache + 1);
        }).AddTo(gameObject);

        _use.OnClickAsObservable().Subscribe(_ =>
        {
            StartCoroutine(OnUseTask());
        }).AddTo(gameObject);

        _freeEdit.OnClickAsObservable().Subscribe(_ =>
        {
            OnFreeEdit();
        }).AddTo(gameObject);

        _autoEdit.OnClickAsObservable().Subscribe(_ =>
        {
            StartCoroutine(OnAutoEditTask());
        }).AddTo(gameObject);
    }

    /// <summary>
    /// Asks for a new name, prefilled with the current one with a maximum length of 8, and posts
    /// it; the entered text is read from UserDataRepository.editingString rather than from the
    /// dialog object.
    /// </summary>
    private IEnumerator OnChangeNameTask()
    {
        var dialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(
            Dialog.Input,
            new InputDialogData
            {
                title = SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("DialogTitle_ChangeDeckName"),
                introText = SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("DialogText_ChangeDeckName"),
                initialValue = SingletonMonoBehaviour<UserDataRepository>.Instance.decks[_indexCache].Name,
                maxLength = 8,
            },
            false
        );

        yield return dialog.WaitForDecide();

        SingletonMonoBehaviour<UIManager>.Instance.HideDialog();

        // A No decision ends the task without sending any request.
        if (dialog.decisionType == DecisionType.No)
        {
            yield break;
        }

        var url = $"decks/{SingletonMonoBehaviour<UserDataRepository>.Instance.decks[_indexCache].DeckId}/";
        var data = new Dictionary<string, string>() { { "name", SingletonMonoBehaviour<UserDataRepository>.Instance.editingString } };

        var api = ObservableClient.Post<DefaultResponse>(url, data);
        // The guard covers only the request itself; DialogHandler runs after the guard is
        // released.
        using (GetGuardDisposable())
        {
            yield return api;
        }
        yield return ObservableClient.DialogHandler(api);

        if (!api.HasError)
        {
            SingletonMonoBehaviour<UserDataRepository>.Instance.decks[_indexCache].Name = SingletonMonoBehaviour<UserDataRepository>.Instance.editingString;

            _deckName.text = SingletonMonoBehaviour<UserDataRepository>.Instance.decks[_indexCache].Name;
        }
        else
        {
            // On failure the task restarts itself and reopens the input dialog so the user can
            // retry; this repeats until a success or a No decision.
            StartCoroutine(OnChangeNameTask());
        }
    }

    private void DisplayDeck(int index)
    {
        // Out-of-range indices are ignored: with 3 decks, a request for -1 from index 0 or for 3
        // from index 2 leaves the view unchanged.
        if (index < 0 || index >= SingletonMonoBehaviour<UserDataRepository>.Instance.decks.Length)
        {
            return;
        }

        using (GetGuardDisposable())
        {
            _indexCache = index;

            // Also records the shown deck as UserDataRepository.displayingDeck.
            var deckModel = SingletonMonoBehaviour<UserDataRepository>.Instance.displayingDeck =
                SingletonMonoBehaviour<UserDataRepository>.Instance.decks[_indexCache];

            _deckName.text = deckModel.Name;

            _cardCache.Destroy(true, false);
            _cardCache.Clear();

            var getLeader = false;

            foreach (var cardModel in deckModel.GetUserCardModels())
            {
                // One item is created per copy, so a card with Num 3 produces three items.
                for (int i = 0; i < cardModel.Num; i++)
                {
                    var obj = _parent.Add(_cardItemProto, TransformCloneType.KeepOriginal, true);

                    // Only the first copy of the leader card gets the leader id; all others get 0.
                    if (!getLeader && cardModel.CardId == deckModel.LeaderCardId)
                    {
                        getLeader = true;

                        obj.GetComponent<CardItemScrollable>().SetInformation(cardModel, CardItemBase.DisplayType.DeckDetail, deckModel.LeaderCardId);
                    }
                    else
                    {
                        obj.GetComponent<CardItemScrollable>().SetInformation(cardModel, CardItemBase.DisplayType.DeckDetail, 0);
                    }

                    _cardCache.Add(obj);
                }
            }

            // The arrow buttons are hidden at either end: with 3 decks, index 0 shows only right
            // and index 2 shows only left.
            _left.gameObject.SetActive(_indexCache > 0);
            _right.gameObject.SetActive(_indexCache < SingletonMonoBehaviour<UserDataRepository>.Instance.decks.Length - 1);

            // The sprite index and label reflect whether this deck's DeckId equals the active one
            // in common: 0 when it does not, 1 when it is in use.
            _use.GetComponent<UI_SpriteSwitch>().Change(deckModel.DeckId != SingletonMonoBehaviour<UserDataRepository>.Instance.common.DeckId ? 0 : 1);
            _use.GetComponentInChildren<Text>().text = deckModel.DeckId != SingletonMonoBehaviour<UserDataRepository>.Instance.common.DeckId ? "このデッキを使用する" : "このデッキを使用中";
        }
    }

    private IEnumerator OnUseTask()
    {
        var model = SingletonMonoBehaviour<UserDataRepository>.Instance.decks[_indexCache];

        // The deck is already active, so there is nothing to post.
        if (model.DeckId == SingletonMonoBehaviour<UserDataRepository>.Instance.common.DeckId)
        {
            yield break;
        }

        var data = new Dictionary<string, string>() { { "deck_id", model.DeckId.ToString() } };

        // Posting deck_id to commons makes the deck active; the response's Commons replaces the
        // local common data, and the button state is recomputed from it.
        var api = ObservableClient.Post<CommonResponse>("commons", data);
        using (GetGuardDisposable())
        using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable())
        {
            yield return api;
        }

        yield return ObservableClient.DialogHandler(api);

        if (!api.HasError)
        {
            SingletonMonoBehaviour<UserDataRepository>.Instance.common = api.Result.Commons;

            _use.GetComponent<UI_SpriteSwitch>().Change(model.DeckId != SingletonMonoBehaviour<UserDataRepository>.Instance.common.DeckId ? 0 : 1);
            _use.GetComponentInChildren<Text>().text = model.DeckId != SingletonMonoBehaviour<UserDataRepository>.Instance.common.DeckId ? "このデッキを使用する" : "このデッキを使用中";
        }
    }

    private void OnFreeEdit()
    {
        SingletonMonoBehaviour<UIManager>.Instance.ShowPage(
            Page.DeckEdit,
            true,
            new DeckEditPageData
            {
                deckIndex = _indexCache
            }
        );
    }

    private IEnumerator OnAutoEditTask()
    {
        var dialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.DeckAuto);

        yield return dialog.WaitForDecide();

        SingletonMonoBehaviour<UIManager>.Instance.HideDialog();

        if (dialog.decisionType == DecisionType.No)
        {
            yield break;
        }

        // The auto-build mode comes from UserDataRepository.autoType and is appended to the path.
        var api = ObservableClient.Post<DeckEditResponse>($"decks/{SingletonMonoBehaviour<UserDataRepository>.Instance.decks[_indexCache].DeckId}/auto/{SingletonMonoBehaviour<UserDataRepository>.Instance.autoType}");
        using (GetGuardDisposable())
        using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable())
        {
            yield return api;
        }

        yield return ObservableClient.DialogHandler(api);

        if (!api.HasError)
        {
            // On success the local deck takes the server-built card list and leader, and the view
            // is rebuilt from them.
            SingletonMonoBehaviour<UserDataRepository>.Instance.decks[_indexCache].SetCardIdString(api.Result.Decks.Decks);
            SingletonMonoBehaviour<UserDataRepository>.Instance.decks[_indexCache].LeaderCardId = api.Result.Decks.LeaderCardId;

            DisplayDeck(_indexCache);
        }
    }

    /// <summary>
    /// Installed as the card detail dialog's leader callback in OnShowAwake; it runs the change as
    /// a coroutine on this page.
    /// </summary>
    private void OnChangeLeaderCardId(MasterCardModel cardModel, System.IDisposable disposable, System.Action onCompleted)
    {
        StartCoroutine(ChangeLeaderCardIdTask(cardModel, disposable, onCompleted));
    }

    /// <summary>
    /// The caller's disposable is released on every path: at once when the card is already the
    /// leader, otherwise once the request completes. onCompleted is called only after a successful
    /// update.
    /// </summary>
    private IEnumerator ChangeLeaderCardIdTask(MasterCardModel cardModel, System.IDisposable disposable, System.Action onCompleted)
    {
        var deckModel = SingletonMonoBehaviour<UserDataRepository>.Instance.decks[_indexCache];

        if (cardModel.CardId == deckModel.LeaderCardId)
        {
            disposable.Dispose();

            yield break;
        }

        var data = new Dictionary<string, string>() { { "leader_card_id", cardModel.CardId.ToString() } };

        var api = ObservableClient.Post<DefaultResponse>($"decks/{deckModel.DeckId}", data);

        using (disposable)
        using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable())
        {
            yield return api;
        }

        yield return ObservableClient.DialogHandler(api);

        if (!api.HasError)
        {
            deckModel.LeaderCardId = cardModel.CardId;

            DisplayDeck(_indexCache);

            onCompleted();
        }
    }

    public override IEnumerator OnPreShow()
    {
        // Reloads all decks before showing, so the index and the display use the server's current
        // list.
        var api = ObservableClient.Get<DeckResponse>("decks", true);
        yield return api;

        SingletonMonoBehaviour<UserDataRepository>.Instance.decks = api.Result.Decks;
    }

    public override IEnumerator OnShowAwake()
    {
        // Registered on show and cleared on hide, so the dialog calls back into this page only
        // while it is displayed.
        _dialog.OnChangeLeaderCardId = OnChangeLeaderCardId;

        yield break;
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();

        // Renders the deck picked through SetReceivableData, or the previous index if no data was
        // received.
        DisplayDeck(_indexCache);
    }

    public override IEnumerator OnHideAwake()
    {
        _dialog.OnChangeLeaderCardId = null;

        yield break;
    }

    string IRightNavigationParts.GetTitle()
    {
        return SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("Title_Card");
    }

    void IHelpParts.OnHelp()
    {
        Application.OpenURL("http://app-help.example/webview/help/card.html#sub01");
    }

    string IUpperSubTitleParts.GetSubTitle()
    {
        return SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("SubTitle_DeckDetail");
    }

    void IBackButton.OnBack()
    {
        SingletonMonoBehaviour<UIManager>.Instance.HidePage();
    }

    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        _indexCache = (data as DeckDetailPageData).deckIndex;
    }

    BgEffectParts.ColorCategory IBgEffect.GetBgColor()
    {
        return BgEffectParts.ColorCategory.Blue;
    }
}
