/*
 * Reply body with the user's common data and a server timestamp.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class CommonResponse : ResponseBase
{
    [DataMember(Name = "commons")]
    public UserCommonModel Commons;
    [DataMember(Name = "timestamp")]
    public long Timestamp;
}
