/// <summary>
/// Carries the battle-won flag to the rank-up page.
/// </summary>
public class BattleResultRankupPageData : ReceivableDataBase
{
	public bool winner;
}
