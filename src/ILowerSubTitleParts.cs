/// <summary>
/// Implemented by a page that supplies text for its lower subtitle.
/// </summary>
public interface ILowerSubTitleParts
{
    string GetSubTitle();
}
