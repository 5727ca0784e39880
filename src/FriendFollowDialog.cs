/*
 * Asks the player to confirm following or unfollowing a friend. The title, message and sprite come
 * from the DisplayType set through SetReceivableData before showing. Submit records Yes, while
 * cancel and back record No.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System;
using Layout;
using TMPro;
using Extensions;

public class FriendFollowDialogData : ReceivableDataBase
{
    public FriendFollowDialog.DisplayType displayType;
}

public class FriendFollowDialog : DialogPresenter,IBackButton, IDataReceiver
{
    [SerializeField]
    private Button _submit;
    [SerializeField]
    private Button _cancel;
    [SerializeField]
    private Text _title;
    [SerializeField]
    private Text _message;
    [SerializeField]
    private UI_SpriteSwitch spriteSwitch;
    /// <summary>
    /// Set only through SetReceivableData; if no data arrives it stays at Follow, the first enum
    /// member.
    /// </summary>
    private DisplayType _displayType;
    public enum DisplayType
    {
        Follow,
        Remove
    }

    private void Start()
    {
        _submit.OnClickAsObservable().Subscribe(_ => OnSubmit()).AddTo(gameObject);
        _cancel.OnClickAsObservable().Subscribe(_ => OnCancel()).AddTo(gameObject);
    }

    private void OnSubmit()
    {
        _decisionType = DecisionType.Yes;
    }

    private void OnCancel()
    {
        _decisionType = DecisionType.No;
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();
        // Follow shows sprite index 1 and Remove shows index 0, each with its own localized title
        // and message keys.
        switch(_displayType)
        {
            case DisplayType.Follow:
                _title.text = LangaugeManager.Instance.LocalizeText("FriendFollow_TitleFollow");
                _message.text = LangaugeManager.Instance.LocalizeText("FriendFollow_MessageFollow");
                spriteSwitch.Change(1);
                break;
            case DisplayType.Remove:
                _title.text = LangaugeManager.Instance.LocalizeText("FriendFollow_TitleRemove");
                _message.text = LangaugeManager.Instance.LocalizeText("FriendFollow_MessageRemove");
                spriteSwitch.Change(0);
                break;
        }
    }
    
    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        // data must be a FriendFollowDialogData, otherwise the as-cast yields null and this
        // throws.
        this._displayType = (data as FriendFollowDialogData).displayType;
    }   
    void IBackButton.OnBack()
    {
        OnCancel();
    }
}
