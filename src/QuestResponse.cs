/*
 * Reply body listing the user's quests under the JSON key story.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class QuestResponse : ResponseBase
{
    [DataMember(Name = "story")]
    public UserQuestModel[] Quests;
}
