/*
 * Pairs the player's own rank with the array of ranker entries.
 */
using System.Runtime.Serialization;

[System.Serializable]
public class EventHalloweenRankingModel
{
    [DataMember(Name = "my_rank")]
    public int MyRank;
    [DataMember(Name = "rankers")]
    public EventHalloweenRankerModel[] Rankers;
}
