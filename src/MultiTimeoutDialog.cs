/*
 * Choice shown after a multiplayer timeout: Cancel and back record No, retry records Yes, and both
 * then hide the dialog through UIManager.
 */
using Common;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class MultiTimeoutDialog : DialogPresenter, IBackButton
{
    [SerializeField]
    Button _cancel;

    [SerializeField]
    Button _reChallenge;

    void Start()
    {
        _cancel.OnClickAsObservable().Subscribe(
            _ => OnCancel()
        ).AddTo(gameObject);

        _reChallenge.OnClickAsObservable().Subscribe(
            _ => OnReChallenge()
        ).AddTo(gameObject);
    }

    // 放棄する
    void OnCancel()
    {
        _decisionType = DecisionType.No;

        // 放棄する トップに戻る
        UIManager.Instance.HideDialog();
    }

    // もう一度挑戦する
    void OnReChallenge()
    {
        // The decision is stored before HideDialog is called, so it is already set while the
        // dialog is being hidden.
        _decisionType = DecisionType.Yes;

        // もう一度挑戦する チャレンジに戻る
        UIManager.Instance.HideDialog();
    }

    // トップに戻る
    void IBackButton.OnBack()
    {
        OnCancel();
    }
}
