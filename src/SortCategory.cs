/// <summary>
/// Lists the sort keys, with implicit values counting up from zero.
/// </summary>
public enum SortCategory
{
    Element,
    Cost,
    Power,
    Rarity,
    Race,
    Num,
    Level
}
