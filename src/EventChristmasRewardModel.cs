/*
 * Defines reward tables: a model pairing ranking rewards with point rewards, a point reward item
 * that carries an event point range, and RewardListModel, which groups reward items under a
 * Min/Max range.
 */
using System.Runtime.Serialization;

[System.Serializable]
public class EventChristmasRewardModel
{
    [DataMember(Name = "ranking_reward")]
    public MultiBattleRankMatchRankingRewardModel[] RankingReward;
    [DataMember(Name = "point_reward")]
    public EventChristmasSockRewardModel[] PointReward;
}

[System.Serializable]
public class EventChristmasSockRewardModel : UserItemModel
{
    [DataMember(Name = "event_point_min")]
    public int Min;
    [DataMember(Name = "event_point_max")]
    public int Max;
}

[System.Serializable]
public class RewardListModel
{
    /// <summary>
    /// Unlike the point reward fields, Min, Max and rewards carry no DataMember names.
    /// </summary>
    public int Min;
    public int Max;
    public UserItemModel[] rewards;
}
