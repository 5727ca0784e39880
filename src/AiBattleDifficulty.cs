/// <summary>
/// The three difficulty settings an AI battle can take, in declared order.
/// </summary>
public enum AiBattleDifficulty
{
    Normal,
    Hard,
    Maniac,
}
