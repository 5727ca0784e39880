/*
 * Reply body listing rank match point rewards under the key multibattle.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class MultiBattleRankMatchPointRewardResponse : ResponseBase
{
    [DataMember(Name = "multibattle")]
    public MultiBattleRankMatchPointRewardModel[] PointReward;
}
