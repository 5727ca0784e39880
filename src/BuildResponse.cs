using System;
using System.Runtime.Serialization;

/// <summary>
/// Server status: Build selects the server type, Timestamp is the server clock in unix seconds.
/// </summary>
[Serializable]
public class BuildResponse : ResponseBase
{
    [DataMember(Name = "build")]
    public int Build;
    [DataMember(Name = "timestamp")]
    public long Timestamp;
}
