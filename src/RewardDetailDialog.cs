/*
 * Lists the title models passed in through SetReceivableData in an infinite scroll. The list is
 * rebuilt and rewound on every show. The cancel button and the back button both just hide the
 * dialog.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class RewardDetailDialogData : ReceivableDataBase
{
    public MasterTitleModel[] models;
}

public class RewardDetailDialog : DialogPresenter, IBackButton, IDataReceiver
{

    [SerializeField]
    private InfiniteScrollEx _scrollReward;
    [SerializeField]
    private Button _cancel;

    [HideInInspector]
    public MasterTitleModel[] models;

    private void Start()
    {
        _cancel.OnClickAsObservable().Subscribe(_ =>
        {
            OnCancel();
        }).AddTo(gameObject);
    }

    private void OnCancel()
    {
        SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();

        // The scroll is sized to models.Length, so models must be set before showing and its count
        // decides how many rows exist.
        _scrollReward.RefreshItems(models.Length);
        _scrollReward.ResetNormalizedPosition();
    }

    void IBackButton.OnBack()
    {
        OnCancel();
    }

    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        models = (data as RewardDetailDialogData).models;
    }
}
