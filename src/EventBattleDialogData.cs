/*
 * Carries a lottery model and an integer event type as receivable dialog data.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Branch;

public class EventBattleDialogData : ReceivableDataBase
{
    public EventHomunculusLotteryModel lotteryModel;
    public int eventType;
}
