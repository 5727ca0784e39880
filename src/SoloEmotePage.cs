/*
 * Lets the user pick which seven emotes go in their deck. The deck and the owned list are built
 * from the repository's emote models, and items are dragged between the two drop areas, which are
 * shown only while a drag is active. Each change updates emoteDeck or emoteList and rebuilds the
 * view through Refresh. Refresh keeps the horizontal scroll position tracked by OnValueChanged.
 * Saving requires exactly seven emotes and posts them only if they differ from the repository's
 * stored deck; after a successful post it refetches the emotes and updates the repository.
 */
using Assets;
using Extensions;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// エモートの設定ページ
/// </summary>
public class SoloEmotePage : PagePresenter, IRightNavigationParts, IHelpParts, ILowerSubTitleParts, IBackButton, IBgEffect
{
    #region SerializeField
    /// <summary>
    /// スクロールビュー
    /// </summary>
    [SerializeField]
    private ItemScrollView _itemScroll;

    /// <summary>
    /// デッキのドラッグ可能範囲
    /// </summary>
    [SerializeField]
    private CardItemDropAreaEditingDeck _deckArea;
    /// <summary>
    /// リストのドラッグ可能範囲
    /// </summary>
    [SerializeField]
    private CardItemDropAreaEditingCard _listArea;

    /// <summary>
    /// 保存するボタン
    /// </summary>
    [SerializeField]
    private Button _save;

    /// <summary>
    /// Fixed deck slot views; Refresh indexes 0 to 6, so the array must hold at least seven
    /// entries.
    /// </summary>
    [SerializeField]
    private EmoteItem[] item;
    [SerializeField]
    private ScrollRect scrollRect;
    #endregion

    /// <summary>
    /// Copied from UserDataRepository on every show; DisplayUI splits it into the deck and the
    /// list.
    /// </summary>
    private EmoteModel[] model;

    /// <summary>
    /// Emote ids in slot order; OnDropDeck caps it at seven.
    /// </summary>
    private List<int> emoteDeck = new List<int>();
    public List<int> emoteList = new List<int>();

    /// <summary>
    /// Last horizontal scroll position, recorded by OnValueChanged, restored by Refresh and reset
    /// to 0 on hide.
    /// </summary>
    private float normalize = 0;
    #region Function
    private void Start()
    {
        // Polls the static drag state every frame. ThrottleFrame(1) passes a change on only after
        // a frame with no further change, so the drop areas show after a drag begins and hide
        // after the drop handlers have run.
        this.ObserveEveryValueChanged(_ => EmoteItem.droppableItem != null)
            .ThrottleFrame(1)
            .Subscribe(x => DisplayDropArea(x))
            .AddTo(gameObject);

        _deckArea.dropTrigger.OnDropAsObservable()
            .Subscribe(_ => OnDropDeck())
            .AddTo(gameObject);

        _listArea.dropTrigger.OnDropAsObservable()
            .Subscribe(_ => OnDropList())
            .AddTo(gameObject);

        // 保存するボタンが押下されたら
        _save.OnClickAsObservable()
            .Subscribe(_ =>
                {
                    StartCoroutine(OnSaveTask());
                })
            .AddTo(gameObject);
    }

    void DisplayDropArea(bool display)
    {
        _deckArea.gameObject.SetActive(display);
        _listArea.gameObject.SetActive(display);
    }

    private void DisplayUI()
    {
        // Any model with a nonzero Slot belongs to the deck, in model order. The same ids become
        // the repository baseline that OnSaveTask compares against.
        emoteDeck = model.Where(x => x.Slot != 0).Select(x => x.EmoteId).ToList();
        UserDataRepository.Instance.emoteDeck = emoteDeck.ToArray();

        // Emotes with Slot 0 form the owned list, sorted by id.
        emoteList = model.Where(x => x.Slot == 0).Select(x => x.EmoteId).ToList();
        emoteList.Sort();
        StartCoroutine(Refresh());
    }

    private IEnumerator Refresh() {
        item.ToList().ForEach(x => x.gameObject.SetActive(false));

        // Only the first emoteDeck.Count slots are shown, up to seven; each slot gets its index
        // through OnSetInfo.
        for (var i = 0; i < 7; i++)
        {
            if (emoteDeck.Count >= i + 1)
            {
                item[i].gameObject.SetActive(true);
                item[i].OnSetInfo(i);
            }
            else
            {
                item[i].gameObject.SetActive(false);
            }
        }

        emoteList.Sort();

        // CreateElements can reset the scroll, so the old position is saved first and restored
        // after a frame, once layout is rebuilt. A short tween then refreshes the elements; for
        // example, 0.5 is restored and then tweened to 0.49 over 0.1 s.
        var oldNormalize = normalize;
        _itemScroll.CreateElements(emoteList.Count);
        yield return new WaitForEndOfFrame();
        scrollRect.horizontalNormalizedPosition = oldNormalize;
        DOTween.Sequence().Append(DOTween.To(
                          () => scrollRect.horizontalNormalizedPosition,
                          r => { scrollRect.horizontalNormalizedPosition = r; },
             oldNormalize - 0.01f, 0.1f)).OnComplete(() => _itemScroll.RefreshElements());
    }


    public void OnDropDeck()
    {
        // ドロップ先がリストエリアならデッキに移動
        if (EmoteItem.droppableItemBase.GetComponentInParent<EmoteListArea>() == null)
        {
            return;
        }

        // A full deck of seven ignores further drops.
        if (emoteDeck.Count >= 7)
        {
            return;
        }

        var emote = EmoteItem.droppableItemBase.GetComponent<EmoteItem>();
        emoteDeck.Add(emote.GetEmoteID());

        // List.Remove drops only the first matching id.
        emoteList.Remove(emote.GetEmoteID());

        StartCoroutine(Refresh());
    }

    public void OnDropList()
    {
        // ドロップ先がデッキエリアならリストに追加
        if (EmoteItem.droppableItemBase.GetComponentInParent<EmoteDeckArea>() == null)
        {
            return;
        }

        var emote = EmoteItem.droppableItemBase.GetComponent<EmoteItem>();

        emote.GetEmoteID();

        emoteDeck.Remove(emote.GetEmoteID());

        emoteList.Add(emote.GetEmoteID());

        StartCoroutine(Refresh());
    }

    /// <summary>
    /// 保存時の処理
    /// </summary>
    /// <returns>The task.</returns>
    private IEnumerator OnSaveTask()
    {
        // Exactly seven emotes are required; OnDropDeck prevents more, so any count below seven
        // shows error 30001.
        if (emoteDeck.Count < 7)
        {
            var dialog = UIManager.Instance.ShowDialog(Dialog.Single, new SingleDialogData { text = "エラーコード：30001\nエモートが7個ではありません", errorCode = 0 });
            yield return dialog.WaitForDecide();

            UIManager.Instance.HideDialog();
            yield break;
        }

        // If the deck is unchanged, no request is sent: a one-second loading pause is followed by
        // the success dialog. SequenceEqual compares order, so reordering the same ids counts as a
        // change.
        if (UserDataRepository.Instance.emoteDeck.SequenceEqual(emoteDeck.ToArray()))
        {
            using (GetGuardDisposable())
            {
                using (LoadingManager.Instance.GetLoadingDisposable())
                {
                    yield return new WaitForSeconds(1);
                }
            }

            var dialog = UIManager.Instance.ShowDialog(Dialog.Single, new SingleDialogData { text = "エモート設定を保存しました", errorCode = 0 });
            yield return dialog.WaitForDecide();

            UIManager.Instance.HideDialog();
            yield break;
        }

        // Ids are joined with commas in deck order; for example, [3,1,5] gives "3,1,5".
        var emote = string.Join(",", emoteDeck.Select(x => x.ToString()).ToArray());

        Dictionary<string, string> data = new Dictionary<string, string>()
        {
            {"emote_deck",  emote },
        };

        var api = ObservableClient.Post<DefaultResponse>("emote", data);

        using (GetGuardDisposable())
        {
            using (LoadingManager.Instance.GetLoadingDisposable())
            {
                yield return api;

                // After a successful post, waits a second and then refetches the emotes, so the
                // repository model and the deck baseline match the server.
                if (!api.HasError)
                {
                    yield return new WaitForSeconds(1);

                    var emoteApi = ObservableClient.Get<EmoteResponse>("emote", true);

                    yield return emoteApi;

                    UserDataRepository.Instance.emoteModel = emoteApi.Result.Emotes;
                    UserDataRepository.Instance.emoteDeck = emoteApi.Result.Emotes.Where(x => x.Slot != 0).Select(x => x.EmoteId).ToArray();
                }
            }
        }
        // Errors are shown only after the guard and loading overlay are released.
        if (api.HasError)
        {
            yield return ObservableClient.DialogHandler(api);
            yield break;
        }
        {
            // 成功ダイアログ(OKのみ)
            var dialog = UIManager.Instance.ShowDialog(Dialog.Single, new SingleDialogData { text = "エモート設定を保存しました", errorCode = 0 });

            yield return dialog.WaitForDecide();
        }
        UIManager.Instance.HideDialog();
    }

    /// <summary>
    /// Indexes directly into the list, so an out-of-range index throws.
    /// </summary>
    public int GetEmoteDeck(int index)
    {
        return emoteDeck[index];
    }

    public int GetEmoteList(int index)
    {
        return emoteList[index];
    }

    /// <summary>
    /// The pos argument is ignored; the position is read from scrollRect.
    /// </summary>
    public void OnValueChanged(Vector2 pos)
    {
        normalize = scrollRect.horizontalNormalizedPosition;
    }

    private bool isPlayVoice;
    /// <summary>
    /// Only one voice can play at a time: a call made while another is playing returns at once
    /// without queuing.
    /// </summary>
    public IEnumerator PlayVoice(string voice, string sheet)
    {
        if (isPlayVoice)
        {
            yield break;
        }
        isPlayVoice = true;
        yield return CRISoundPlayer.Instance.PlayVoiceWaitAsObservable(voice, sheet, 2).StartAsCoroutine();
        isPlayVoice = false;
    }
    #endregion

    #region Event

    protected override void OnShowStart()
    {
        base.OnShowStart();

        // ローカルデータ更新
        model = UserDataRepository.Instance.emoteModel;
        // Cleared on every show so that a playback cut off by hiding does not block voices
        // forever.
        isPlayVoice = false;

        DisplayUI();
    }

    protected override void OnHideComplete()
    {
        base.OnHideComplete();

        normalize = 0;
    }

    void IHelpParts.OnHelp()
    {
        Application.OpenURL("http://help.example/webview/help/card.html#sub01");
    }

    string ILowerSubTitleParts.GetSubTitle()
    {
        return LangaugeManager.Instance.LocalizeText("SubTitle_Emote");
    }

    string IRightNavigationParts.GetTitle()
    {
        return LangaugeManager.Instance.LocalizeText("Title_Emote");
    }

    void IBackButton.OnBack()
    {
        UIManager.Instance.HidePage();
    }

    BgEffectParts.ColorCategory IBgEffect.GetBgColor()
    {
        return BgEffectParts.ColorCategory.Blue;
    }

    #endregion
}
