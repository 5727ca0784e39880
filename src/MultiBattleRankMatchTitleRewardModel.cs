using MessagePack;
using System;
using System.Runtime.Serialization;
using Utf8Json;

/// <summary>
/// Each reward covers the tier range from HierarchyMin to HierarchyMax. Item type 0 is left for the
/// display to judge.
/// </summary>
[Serializable]
public class MultiBattleRankMatchTitleRewardModel
{
    /// <summary>
    /// 称号報酬の階級の上限
    /// </summary>
    [DataMember(Name = "hierarchy_max")]
    public int HierarchyMax;

    /// <summary>
    /// 称号報酬の階級の下限
    /// </summary>
    [DataMember(Name = "hierarchy_min")]
    public int HierarchyMin;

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
