/// <summary>
/// Reuses EventHalloweenRankerModel's fields and master-data lookups without change.
/// </summary>
[System.Serializable]
public class EventChristmasRankerModel : EventHalloweenRankerModel
{
}
