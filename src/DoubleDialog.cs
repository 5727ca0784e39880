/*
 * Confirm dialog whose message comes from a DoubleDialogData. SetReceivableData caches the data,
 * OnShowStart copies its text into the label, submit records Yes, and cancel or back records No.
 */
using System;
using UniRx;
using UnityEngine.UI;
using Branch;
using UnityEngine;

public class DoubleDialogData : ReceivableDataBase
{
    public string text;
}

public class DoubleDialog : DialogPresenter, IBackButton, IDataReceiver
{
    [SerializeField]
    private Text _content;

    [SerializeField]
    private Image _submitImage;

    [SerializeField]
    private Button _submit;

    [SerializeField]
    private Button _cancel;



    private DoubleDialogData _dataCache;

    private void Start()
    {
        _submit.OnClickAsObservable()
            .Subscribe(_ =>
            {
                OnSubmit();
            })
            .AddTo(gameObject);

        _cancel.OnClickAsObservable()
            .Subscribe(_ =>
            {
                OnCancel();
            })
            .AddTo(gameObject);

    }

    protected override void OnShowStart()
    {
        base.OnShowStart();

        // Requires SetReceivableData with a DoubleDialogData before showing. Missing data or data
        // of another type leaves _dataCache null, and this line then throws.
        _content.text = _dataCache.text;
    }

    private void OnCancel()
    {
        _decisionType = DecisionType.No;
    }

    private void OnSubmit()
    {
        _decisionType = DecisionType.Yes;
    }

    void IBackButton.OnBack()
    {
        OnCancel();
    }

    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        this._dataCache = data as DoubleDialogData;
    }
}
