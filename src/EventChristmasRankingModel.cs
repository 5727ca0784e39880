/// <summary>
/// Reuses EventHalloweenRankingModel, so its Rankers are EventHalloweenRankerModel instances.
/// </summary>
[System.Serializable]
public class EventChristmasRankingModel : EventHalloweenRankingModel
{
}
