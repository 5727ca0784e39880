using System;

/// <summary>
/// The card that the card detail dialog shows, and how it was opened.
/// </summary>
public class CardDetailDialogData : ReceivableDataBase
{
    public CardItemBase.DisplayType displayType;
    public MasterCardModel cardMaster;
    public CardItemDraggable.OpenDisplayType openDisplayType;
    /// <summary>
    /// Gets the card id when the dialog moves the card into or out of the edited deck.
    /// </summary>
    public Action<int> callback;
}
