namespace Battle
{
    /// <summary>
    /// How the battle was decided; 0 is an ordinary end.
    /// </summary>
    public enum BattleVictoryReason
    {
        GiveUp = 1,
        Timeout = 2,
    }
}
