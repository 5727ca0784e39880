/*
 * Holds the uuid and session id the server sends as auth data.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class UserAuthModel
{
    [DataMember(Name = "uuid")]
    public string Uuid;
    [DataMember(Name = "session_id")]
    public string SessionId;
}
