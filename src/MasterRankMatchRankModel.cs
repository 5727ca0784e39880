/*
 * One rank of a rank match event: its title, rank label, hierarchy and point value, as served.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class MasterRankMatchRankModel
{
    [DataMember(Name = "event_id")]
    public int EventId;
    [DataMember(Name = "title")]
    public string Title;
    [DataMember(Name = "rank")]
    public string Rank;
    [DataMember(Name = "hierarchy")]
    public int Hierarchy;
    [DataMember(Name = "point")]
    public int Point;
}
