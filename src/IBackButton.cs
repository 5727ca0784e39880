/// <summary>
/// A page or dialog that handles the back button while it is on top.
/// </summary>
public interface IBackButton
{
    void OnBack();
}
