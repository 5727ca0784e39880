/// <summary>
/// Kind of battle. The number goes into the battle create URL, so the server shares these values.
/// </summary>
public enum BattleType
{
    UNKNOWN = 0,
    CPU = 1,
    CPU_QUEST = 2,
    CPU_PARTNER_QUEST = 3,
    CPU_TUTORIAL = 4,
    CPU_JUN_LESSON = 5,
    MATCH_RANK = 6,
    MATCH_ROOM = 7,
    MATCH_FRIEND = 8,
}
