using System;
using System.Runtime.Serialization;

/// <summary>
/// ホムンクルス爆誕祭ルーレット抽選の報酬受取のレスポンス
/// </summary>
[Serializable]
public class EventHomunculusRewardResponse : ResponseBase
{
    /// <summary>
    /// 報酬
    /// </summary>
    [DataMember(Name = "multibattle")]
    public EventHomunculusRewardModel Reward;
}
