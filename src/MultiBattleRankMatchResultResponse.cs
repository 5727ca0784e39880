/*
 * Reply body with a rank match result under key multibattle.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class MultiBattleRankMatchResultResponse : ResponseBase
{
    [DataMember(Name = "multibattle")]
    public MultiBattleRankMatchResultModel RankMatchResult;
}
