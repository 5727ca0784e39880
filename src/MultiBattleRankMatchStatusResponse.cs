/*
 * Reply body with the rank match status under key multibattle.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class MultiBattleRankMatchStatusResponse : ResponseBase
{
    [DataMember(Name = "multibattle")]
    public MultiBattleRankMatchStatusModel Status;
}
