using System;
using System.Runtime.Serialization;

/// <summary>
/// クリスマスのデータ表示
/// </summary>
[Serializable]
public class ChristmasRewardModel
{
    /// <summary>
    /// イベントID
    /// </summary>
    [DataMember(Name = "event_id")]
    public int EventId;

    /// <summary>
    /// 段階の上限
    /// </summary>
    [DataMember(Name = "max")]
    public int Max;

    /// <summary>
    /// 段階の下限
    /// </summary>
    [DataMember(Name = "min")]
    public int Min;

    /// <summary>
    /// アイテムタイプ
    /// 2:経験値,4:ゴールド,6:エーテル,12:バトルポイント
    /// </summary>
    [DataMember(Name = "item_type")]
    public int ItemType;

    /// <summary>
    /// アイテムID
    /// </summary>
    [DataMember(Name = "item_id")]
    public int ItemId;

    /// <summary>
    /// アイテム名
    /// </summary>
    [DataMember(Name = "item_name")]
    public string ItemName;

    /// <summary>
    /// 報酬の個数
    /// </summary>
    [DataMember(Name = "num")]
    public int Num;
}
