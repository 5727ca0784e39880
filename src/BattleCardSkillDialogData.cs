/// <summary>
/// Dialog data holding a card's master record and a master skill.
/// </summary>
public class BattleCardSkillDialogData : ReceivableDataBase
{
    public MasterCardModel card;
    public MasterSkillModel skill;
}
