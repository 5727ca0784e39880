/// <summary>
/// Sort order; the value is the order tab's index.
/// </summary>
public enum OrderCategory
{
    Asc,
    Desc,
}
