/*
 * Reply body with partner quests under the key story, and the user's partners.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class PartnerQuestResponse : ResponseBase
{
    [DataMember(Name = "story")]
    public UserPartnerQuestModel[] PartnerQuests;
    [DataMember(Name = "partners")]
    public UserPartnerModel[] Partners;
}
