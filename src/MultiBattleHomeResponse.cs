/*
 * Reply body with the multi-battle home data under key multibattle.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class MultiBattleHomeResponse : ResponseBase
{
    [DataMember(Name = "multibattle")]
    public MultiBattleHomeModel MultiBattleHome;
}
