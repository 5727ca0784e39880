/// <summary>
/// A page or dialog that takes the data passed to UIManager.ShowPage/ShowDialog before it shows.
/// </summary>
public interface IDataReceiver
{
    void SetReceivableData(ReceivableDataBase data);
}
