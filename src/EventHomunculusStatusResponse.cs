using System;
using System.Runtime.Serialization;

/// <summary>
/// ホムンクルス爆誕祭ルーレット抽選のステータスを取得するレスポンス
/// </summary>
[Serializable]
public class EventHomunculusStatusResponse : ResponseBase
{
    /// <summary>
    /// ステータス
    /// </summary>
    [DataMember(Name = "multibattle")]
    public EventHomunculusStatusModel Status;
}
