using MessagePack;
using System;
using System.Runtime.Serialization;
using Utf8Json;

/// <summary>
/// The field name stays lowercase. The JSON key comes from DataMember, so renaming the field does
/// not change the wire format.
/// </summary>
[Serializable]
public class MultiBattleRankMatchHierarchyRewardModel
{
    /// <summary>
    /// 階級
    /// </summary>
    [DataMember(Name = "hierarchy")]
    public int hierarchy;

    /// <summary>
    /// 称号
    /// </summary>
    [DataMember(Name = "title")]
    public string Title;

    /// <summary>
    /// 階級名
    /// </summary>
    [DataMember(Name = "rank")]
    public string Rank;
}
