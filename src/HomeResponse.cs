/*
 * Reply body with the home data and the user's common data.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class HomeResponse : ResponseBase
{
    [DataMember(Name = "home")]
    public UserHomeModel home;
    [DataMember(Name = "commons")]
    public UserCommonModel Commons;
}
