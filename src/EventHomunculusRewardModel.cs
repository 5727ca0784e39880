/*
 * Defines reward tables: total rewards keyed by a win count range, and point rewards that reuse
 * MultiBattleRankMatchPointRewardModel. It also defines a Halloween reward model that pairs that
 * base point reward type with ranking rewards.
 */
using System.Runtime.Serialization;

[System.Serializable]
public class EventHomunculusRewardModel
{
    [DataMember(Name = "total_reward")]
    public EventHomunculusTotalRewardModel[] TotalReward;
    [DataMember(Name = "point_reward")]
    public EventHomunculusPointRewardModel[] PointReward;
}
[System.Serializable]
public class EventHomunculusTotalRewardModel
{
    [DataMember(Name = "win_max")]
    public int WinMax;
    [DataMember(Name = "win_min")]
    public int WinMin;
    [DataMember(Name = "item_type")]
    public int ItemType;
    [DataMember(Name = "item_id")]
    public int ItemId;
    [DataMember(Name = "item_name")]
    public string ItemName;
    [DataMember(Name = "num")]
    public int Num;
}
/// <summary>
/// Adds no members to MultiBattleRankMatchPointRewardModel.
/// </summary>
[System.Serializable]
public class EventHomunculusPointRewardModel : MultiBattleRankMatchPointRewardModel
{
}
/// <summary>
/// Uses the same ranking reward type as EventChristmasRewardModel, but with the base point reward
/// type instead of a sock reward with a point range.
/// </summary>
[System.Serializable]
public class EventHalloweenRewardModel
{
    [DataMember(Name = "point_reward")]
    public MultiBattleRankMatchPointRewardModel[] PointReward;
    [DataMember(Name = "ranking_reward")]
    public MultiBattleRankMatchRankingRewardModel[] RankingReward;
}
