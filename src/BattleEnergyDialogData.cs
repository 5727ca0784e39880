using System.Collections.Generic;
using Battle;

/// <summary>
/// The player's energy cards that the energy dialog lists.
/// </summary>
public class BattleEnergyDialogData : ReceivableDataBase
{
    public List<CardStatus> cards;
}
