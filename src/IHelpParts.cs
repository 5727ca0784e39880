/// <summary>
/// A page that opens its help from the help button.
/// </summary>
public interface IHelpParts
{
    void OnHelp();
}
