/*
 * Reply body with a room match status under key multibattle.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class MultiRoomMatchStatusResponse : ResponseBase
{
    [DataMember(Name = "multibattle")]
    public MultiStatusModel Status;
}
