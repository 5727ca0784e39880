/// <summary>
/// Implemented by a page that supplies text for its upper subtitle.
/// </summary>
public interface IUpperSubTitleParts
{
    string GetSubTitle();
}
