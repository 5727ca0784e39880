/*
 * A rank match point reward row holding only its point value.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class MasterRankMatchPointRewardModel
{
    [DataMember(Name = "point")]
    public int Point;
}
