/// <summary>
/// Index of the deck whose sleeve the deck dialog changes.
/// </summary>
public class DeckDialogData : ReceivableDataBase
{
    public int deckIndex;
}
