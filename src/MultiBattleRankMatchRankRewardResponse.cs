/*
 * Reply body with the rank match rank reward under key multibattle.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class MultiBattleRankMatchRankRewardResponse : ResponseBase
{
    [DataMember(Name = "multibattle")]
    public MultiBattleRankMatchRankRewardModel RankReward;
}
