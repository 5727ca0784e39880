/// <summary>
/// Reuses EventHomunculusLotteryModel's lottery value and its two EventHomunculusModel entries,
/// unchanged.
/// </summary>
[System.Serializable]
public class EventChristmasLotteryModel : EventHomunculusLotteryModel
{
}
