/*
 * Reply body with the friend list, used for both GET and POST.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class FriendResponse : ResponseBase
{
    [DataMember(Name = "friends")]
    public UserFriendModel[] Friends;
}
