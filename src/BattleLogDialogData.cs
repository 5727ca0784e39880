/// <summary>
/// Dialog data for the battle log; it carries no fields.
/// </summary>
public class BattleLogDialogData : ReceivableDataBase
{
}
