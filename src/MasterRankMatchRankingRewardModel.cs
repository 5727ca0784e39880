/*
 * A rank match reward band for an event, from RankingMin to RankingMax.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class MasterRankMatchRankingRewardModel
{
    [DataMember(Name = "event_id")]
    public int EventId;
    [DataMember(Name = "ranking_min")]
    public int RankingMin;
    [DataMember(Name = "ranking_max")]
    public int RankingMax;
}
