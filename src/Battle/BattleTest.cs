namespace Battle
{
    /// <summary>
    /// How a battle command is put into the battle API's URL: its slots are the battle id, the
    /// command, the select id and the place.
    /// </summary>
    public static class BattleTest
    {
        public static bool UseStringCommand = false;

        public const string URLFormat = "battle/{0}?command={1}&select_id={2}&place={3}";

        public static string EnumToStringCommand(BattleCommand command)
        {
            return command.ToString().ToLower();
        }
    }
}
