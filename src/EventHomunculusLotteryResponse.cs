using System;
using System.Runtime.Serialization;

/// <summary>
/// ホムンクルス爆誕祭ルーレット抽選の抽選一覧を取得するレスポンス
/// </summary>
[Serializable]
public class EventHomunculusLotteryResponse : ResponseBase
{
    /// <summary>
    /// 抽選一覧
    /// </summary>
    [DataMember(Name = "multibattle")]
    public EventHomunculusLotteryModel Lottery;
}
