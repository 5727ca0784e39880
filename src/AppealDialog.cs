/*
 * Shows one of two appeal images, chosen by type, and closes with a No decision. The type arrives
 * through SetReceivableData. OnShowStart picks sprite index 0 for Lesson and 1 for any other type.
 * The cancel button and the back button both record No and hide the dialog through UIManager.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class AppealDialogData : ReceivableDataBase
{
    public AppealDialog.AppealType appealType;
}

public class AppealDialog : DialogPresenter, IBackButton, IDataReceiver
{
    [SerializeField]
    private Button _cancel;
    [SerializeField]
    private UI_SpriteSwitch sprite;

    AppealType appealType;
    
    // Use this for initialization
    void Start()
    {
        _cancel.OnClickAsObservable().Subscribe(_ => OnCancel()).AddTo(gameObject);
    }

    void OnCancel()
    {
        _decisionType = DecisionType.No;
        SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();
        sprite.Change(appealType == AppealType.Lesson ? 0 : 1);
    }

    void IBackButton.OnBack()
    {
        OnCancel();
    }

    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        // The cast result is dereferenced directly, so the data must be an AppealDialogData.
        appealType = (data as AppealDialogData).appealType;
    }

    public enum AppealType : int
    {
        Lesson,
        Story,
    };

}
