/// <summary>
/// Dialog data carrying a single message text.
/// </summary>
public class BattleSingleDialogData : ReceivableDataBase
{
    public string message;
}
