/// <summary>
/// A row of an InfiniteScrollEx list; count is the index of the entry it shows.
/// </summary>
public interface IScrollItem
{
    void UpdateItem(int count);
}
