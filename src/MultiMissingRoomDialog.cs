/*
 * Dialog for a multiplayer room that is missing; Cancel and back set the decision to No and hide
 * the dialog through UIManager.
 */
using Common;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class MultiMissingRoomDialog : DialogPresenter, IBackButton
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
    }

    // cancel
    void OnCancel()
    {
        _decisionType = DecisionType.No;

        // 放棄する トップに戻る
        UIManager.Instance.HideDialog();
    }

    // トップに戻る
    void IBackButton.OnBack()
    {
        OnCancel();
    }
}
