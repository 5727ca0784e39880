/*
 * Yes/no dialog: the yes button records Yes, and the no button and back both record No. Neither
 * handler hides the dialog; each only sets the decision value.
 */
using System;
using UniRx;
using UnityEngine.UI;
using Branch;
using UnityEngine;

public class DeckSetDialog : DialogPresenter, IBackButton
{
    [SerializeField]
    private Button _no;

    [SerializeField]
    private Button _yes;

    private void Start()
    {
        _no.OnClickAsObservable()
            .Subscribe(_ =>
            {
                OnCancel();
            })
            .AddTo(gameObject);

        _yes.OnClickAsObservable()
            .Subscribe(_ =>
            {
                _decisionType = DecisionType.Yes;
            })
            .AddTo(gameObject);
    }

    private void OnCancel()
    {
        _decisionType = DecisionType.No;
    }

    void IBackButton.OnBack()
    {
        OnCancel();
    }
}
