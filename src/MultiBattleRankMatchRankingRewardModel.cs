using MessagePack;
using System;
using System.Runtime.Serialization;
using Utf8Json;

/// <summary>
/// Each reward covers the rank range from RankingMin to RankingMax within one event. Item type 0 is
/// left for the display to judge.
/// </summary>
[Serializable]
public class MultiBattleRankMatchRankingRewardModel
{
    /// <summary>
    /// ランキング報酬のイベントID
    /// </summary>
    [DataMember(Name = "event_id")]
    public int EventId;

    /// <summary>
    /// ランキング報酬の順位の上限
    /// </summary>
    [DataMember(Name = "ranking_max")]
    public int RankingMax;

    /// <summary>
    /// ランキング報酬の順位の下限
    /// </summary>
    [DataMember(Name = "ranking_min")]
    public int RankingMin;

    /// <summary>
    /// アイテムタイプ
    /// 0:見た目で判断してくだされ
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
