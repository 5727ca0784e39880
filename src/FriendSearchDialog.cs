/*
 * Collects a player id to search for. Submit stores the typed text in
 * UserDataRepository.editingString and records Yes; cancel and back record No.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System;
using Layout;
using TMPro;
using Extensions;

public class FriendSearchDialog : DialogPresenter,IBackButton
{
    [SerializeField]
    private Button _submit;
    [SerializeField]
    private Button _cancel;
    [SerializeField]
    private InputField _input;
    [SerializeField]
    private Text _playerid;

    private void Start()
    {
        _submit.OnClickAsObservable().Subscribe(_ => OnSubmit()).AddTo(gameObject);
        _cancel.OnClickAsObservable().Subscribe(_ => OnCancel()).AddTo(gameObject);
    }

    private void OnSubmit()
    {
        // Empty input is ignored: no decision is recorded, so the dialog stays open and
        // editingString keeps its previous value.
        if(string.IsNullOrEmpty(_input.text))
        {
            return;
        }
        UserDataRepository.Instance.editingString = _input.text;
        _decisionType = DecisionType.Yes;
    }

    private void OnCancel()
    {
        _decisionType = DecisionType.No;
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();
        // Clears input left from the last time the dialog was shown and displays the player's own
        // id for reference.
        _input.text = string.Empty;
        _playerid.text = string.Format("あなたのID  {0}", UserDataRepository.Instance.common.PlayerId);
    }
    
    void IBackButton.OnBack()
    {
        OnCancel();
    }
}
