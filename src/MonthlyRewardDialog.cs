/*
 * Shows the monthly reward amount and the remaining count from a UserGetStoneModel; Cancel and
 * back only set the decision to No.
 */
using Common;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class MonthlyRewardDialogData : ReceivableDataBase
{
    public UserGetStoneModel model;
}

public class MonthlyRewardDialog : DialogPresenter, IBackButton, IDataReceiver
{
    [SerializeField]
    Button _cancel;

    [SerializeField]
    Text _reward;

    [SerializeField]
    Text _limit;

    MonthlyRewardDialogData _data;


    // Use this for initialization
    void Start()
    {
        _cancel.OnClickAsObservable().Subscribe(
            _ => OnCancel()
        ).AddTo(gameObject);
    }

    void OnCancel()
    {
        _decisionType = DecisionType.No;
    }

    // IDatasRecevier
    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        _data = data as MonthlyRewardDialogData;
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();

        // Only the first item's Num is shown, so an empty Items array throws. Both texts need
        // SetReceivableData to have stored data first, because otherwise _data is null.
        _reward.text = string.Format(LangaugeManager.Instance.LocalizeText("DialogText_MonthlyReward"), _data.model.Items[0].Num);
        _limit.text = string.Format(LangaugeManager.Instance.LocalizeText("DialogText_MonthlyLimit"), _data.model.Rest);
    }

    // IBackButton
    void IBackButton.OnBack()
    {
        OnCancel();
    }
}
