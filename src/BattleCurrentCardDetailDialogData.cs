using Battle;

/// <summary>
/// The card on the battle field whose details are shown.
/// </summary>
public class BattleCurrentCardDetailDialogData : ReceivableDataBase
{
    public BattleCardItem card;
}
