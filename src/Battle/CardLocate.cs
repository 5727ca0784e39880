namespace Battle
{
    /// <summary>
    /// Where a card is. The server sends it as a number (the logs' from/to); 0 is none.
    /// </summary>
    public enum CardLocate
    {
        None,
        Hand,
        Wait,
        Deck,
        Energy,
        Attack,
        Trigger,
        Player,
        AssistItem,
        SelectHolder,
    }
}
