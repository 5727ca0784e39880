/// <summary>
/// Battle API commands; the lower-cased name is sent as the command.
/// </summary>
public enum BattleApiCommand
{
    REFRESH,
    TURN_END,
    SKIP_CPU,
    TRY_TIMEOUT,
    GIVE_UP,
    PLACE,
    ATTACK,
    TRIGGER,
}
