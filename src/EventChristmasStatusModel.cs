/*
 * Holds integer status counters for the event: toy count, next sock value, total, a last-day flag
 * and sock reward.
 */
using System.Runtime.Serialization;

[System.Serializable]
public class EventChristmasStatusModel
{
    [DataMember(Name = "toy")]
    public int Toy;
    [DataMember(Name = "sock_next")]
    public int SockNext;
    [DataMember(Name = "total")]
    public int Total;
    /// <summary>
    /// The last-day flag is stored as an int rather than a bool.
    /// </summary>
    [DataMember(Name = "is_lastday")]
    public int IsLastDay;
    [DataMember(Name = "sock_reward")]
    public int SockReward;
}
