/// <summary>
/// Which story list to show: a main story chapter or a partner's stories.
/// </summary>
public class SoloStoryListPageData : ReceivableDataBase
{
    public SoloStoryListPage.DisplayType displayType;
    public int chapterId;
    public int partnerId;
}
