/*
 * Reply body listing the reward items a lesson gave.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class LessonResultModel
{
    [DataMember(Name = "items")]
    public UserRewardItem[] Items;
}
