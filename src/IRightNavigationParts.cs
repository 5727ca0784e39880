/// <summary>
/// A page whose title the header shows.
/// </summary>
public interface IRightNavigationParts
{
    string GetTitle();
}
