/*
 * Holds the candy count, a total, a ranking position and a banner string for the event status.
 */
using System.Runtime.Serialization;

[System.Serializable]
public class EventHalloweenStatusModel
{
    [DataMember(Name = "candy")]
    public int Candy;
    [DataMember(Name = "total")]
    public int Total;
    [DataMember(Name = "ranking")]
    public int Ranking;
    [DataMember(Name = "banner")]
    public string Banner;
}
