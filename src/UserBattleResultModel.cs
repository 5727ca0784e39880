using System;
using System.Runtime.Serialization;

/// <summary>
/// Level and exp before and after a battle, with the rewards it gave.
/// </summary>
[Serializable]
public class UserBattleResultModel
{
    [DataMember(Name = "before_level")]
    public int BeforeLevel;
    [DataMember(Name = "after_level")]
    public int AfterLevel;
    [DataMember(Name = "before_exp")]
    public int BeforeExp;
    [DataMember(Name = "after_exp")]
    public int AfterExp;
    [DataMember(Name = "level_up_reward")]
    public UserRewardItem[] LevelUpReward;
    [DataMember(Name = "clear_reward")]
    public UserRewardItem[] ClearReward;
}
