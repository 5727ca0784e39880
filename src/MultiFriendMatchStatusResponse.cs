/*
 * Reply body with a friend match status under key multibattle.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class MultiFriendMatchStatusResponse : ResponseBase
{
    [DataMember(Name = "multibattle")]
    public MultiStatusModel Status;
}
