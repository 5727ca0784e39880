using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows one card. From the deck detail page it can make the card the leader; from deck editing it
/// can move the card into or out of the deck through the data's callback.
/// </summary>
public class CardDetailDialog : DialogPresenter, IBackButton, IDataReceiver
{
    [SerializeField]
    private CardItemBase _card;
    [SerializeField]
    private Text _name;
    [SerializeField]
    private Text _cost;
    [SerializeField]
    private Text _power;
    [SerializeField]
    private Text _skill;
    [SerializeField]
    private Button _leader;
    [SerializeField]
    private Button _deckIn;
    [SerializeField]
    private Button _deckOut;
    [SerializeField]
    private Button _cancel;

    /// <summary>
    /// Set by DeckDetailPage while it is shown: card, guard held during the request, and the action
    /// run on success.
    /// </summary>
    public Action<MasterCardModel, IDisposable, Action> OnChangeLeaderCardId;

    private CardDetailDialogData _data;

    private void Start()
    {
        _leader.OnClickAsObservable().Subscribe(_ =>
        {
            OnChangeLeaderCardId(_data.cardMaster, GetGuardDisposable(), OnCancel);
        }).AddTo(gameObject);

        _deckIn.OnClickAsObservable().Subscribe(_ => OnMove()).AddTo(gameObject);
        _deckOut.OnClickAsObservable().Subscribe(_ => OnMove()).AddTo(gameObject);
        _cancel.OnClickAsObservable().Subscribe(_ => OnCancel()).AddTo(gameObject);
    }

    private void OnMove()
    {
        OnCancel();
        _data.callback(_data.cardMaster.CardId);
    }

    private void OnCancel()
    {
        SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();

        var card = _data.cardMaster;
        _card.SetInformation(card, _data.displayType, true);
        _name.text = card.Name;
        _cost.text = card.Cost.ToString();
        _power.text = card.Power.ToString();
        var skill = card.GetMasterTriggerSkill();
        _skill.text = skill != null ? skill.Description : string.Empty;

        _leader.gameObject.SetActive(_data.displayType == CardItemBase.DisplayType.DeckDetail && OnChangeLeaderCardId != null);
        _deckIn.gameObject.SetActive(_data.callback != null && _data.openDisplayType == CardItemDraggable.OpenDisplayType.DeckEditIn);
        _deckOut.gameObject.SetActive(_data.callback != null && _data.openDisplayType == CardItemDraggable.OpenDisplayType.DeckEditOut);
    }

    void IBackButton.OnBack()
    {
        OnCancel();
    }

    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        _data = data as CardDetailDialogData;
    }
}
