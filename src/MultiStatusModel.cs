using System;
using System.Runtime.Serialization;

/// <summary>
/// Win counts of room or friend matches.
/// </summary>
[Serializable]
public class MultiStatusModel
{
    [DataMember(Name = "win")]
    public int Win;
    [DataMember(Name = "winning_streak")]
    public int WinningStreak;
    [DataMember(Name = "max_winning_streak")]
    public int MaxWinningStreak;
}
