using System;
using System.Runtime.Serialization;

/// <summary>
/// Starting a quest; Quests carries the token that the story progress calls send.
/// </summary>
[Serializable]
public class QuestStartResponse : ResponseBase
{
    [DataMember(Name = "story")]
    public UserBattleStartModel Quests;
}
