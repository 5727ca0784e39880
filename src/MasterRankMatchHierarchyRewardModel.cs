/*
 * A rank match reward band for an event, from HierarchyMin to HierarchyMax.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class MasterRankMatchHierarchyRewardModel
{
    [DataMember(Name = "event_id")]
    public int EventId;
    [DataMember(Name = "hierarchy_min")]
    public int HierarchyMin;
    [DataMember(Name = "hierarchy_max")]
    public int HierarchyMax;
}
