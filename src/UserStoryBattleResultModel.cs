/*
 * Pairs a battle id string with the result model the server sent for it.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class UserStoryBattleResultModel
{
    [DataMember(Name = "battle_id")]
    public string BattleId;
    [DataMember(Name = "result")]
    public UserBattleResultModel Result;
}
