/*
 * Shows a birth date for the user to confirm and records a yes or no decision. The date arrives as
 * three strings through SetReceivableData and is cached. OnShowStart then writes it into the
 * label, so the data must be set before the dialog is shown. The submit button, the cancel button
 * and the back button only set _decisionType.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class AgeVerificationConfirmDialogData : ReceivableDataBase
{
    public string year;
    public string month;
    public string day;
}

public class AgeVerificationConfirmDialog : DialogPresenter, IBackButton, IDataReceiver
{
    [SerializeField]
    Button _cancel;
    [SerializeField]
    Button _submit;
    [SerializeField]
    Text _age;

    // ボタンにバインドされる処理
    void Start()
    {
        _submit.OnClickAsObservable().Subscribe(_ => OnSubmit()).AddTo(this.gameObject);
        _cancel.OnClickAsObservable().Subscribe(_ => OnCancel()).AddTo(this.gameObject);
    }

    public void OnSubmit()
    {
        _decisionType = DecisionType.Yes;
    }

    //戻るボタン
    public void OnCancel()
    {
        _decisionType = DecisionType.No;
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();
        // Builds the label as year年month月day日, for example "2000", "4", "1" gives 2000年4月1日. This
        // reads fields of _dataCache, so a matching data object must already have been received.
        _age.text = string.Format("{0}年{1}月{2}日", _dataCache.year, _dataCache.month, _dataCache.day);
    }

    AgeVerificationConfirmDialogData _dataCache;
    void IBackButton.OnBack()
    {
        OnCancel();
    }

    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        // Because of `as`, any other data type leaves the cache null.
        _dataCache = data as AgeVerificationConfirmDialogData;
    }
}
