/// <summary>
/// The five card attributes, Element to Level, a filter can use.
/// </summary>
public enum FilterCategory
{
    Element,
    Race,
    Cost,
    Rarity,
    Level,
}
