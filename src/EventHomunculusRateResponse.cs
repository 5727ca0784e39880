using System;
using System.Runtime.Serialization;

/// <summary>
/// ホムンクルス爆誕祭ルーレット抽選の確率を取得するレスポンス
/// </summary>
[Serializable]
public class EventHomunculusRateResponse : ResponseBase
{
    /// <summary>
    /// 確率
    /// </summary>
    [DataMember(Name = "multibattle")]
    public EventHomunculusRateModel Rate;
}
