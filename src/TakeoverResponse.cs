/*
 * Response body whose auth key holds a UserTakeoverModel.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class TakeoverResponse : ResponseBase
{
    [DataMember(Name = "auth")]
    public UserTakeoverModel auth;
}
