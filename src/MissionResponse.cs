/*
 * Reply body listing the user's missions under the key missions.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class MissionResponse : ResponseBase
{
    [DataMember(Name = "missions")]
    public UserMissionModel[] Missions;
}
