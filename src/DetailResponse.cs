/*
 * Body of a profile detail reply, with each field mapped from the JSON key in its DataMember; the
 * key story_number fills QuestNumber, so that field and its key are named differently.
 */
using System;
using System.Runtime.Serialization;

/// <summary>
/// Profile statistics with the embedded commons, titles and counts.
/// </summary>
[Serializable]
public class DetailResponse : ResponseBase
{
    [DataMember(Name = "details")]
    public UserDetailModel Details;
    [DataMember(Name = "commons")]
    public UserCommonModel Commons;
    [DataMember(Name = "titles")]
    public UserTitleModel[] Titles;
    [DataMember(Name = "story_number")]
    public int QuestNumber;
    [DataMember(Name = "cards_number")]
    public int CardNumber;
    [DataMember(Name = "partners_number")]
    public int PartnerNumber;
}
