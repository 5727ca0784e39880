/*
 * Fills this row from the editing cards in DeckEdit style and passes each item the editing deck's
 * leader card id.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class CardItemGroupEditingCard : CardItemGroupBase, IScrollItem
{
    public void UpdateItem(int count)
    {
        base.UpdateItems(SingletonMonoBehaviour<UserDataRepository>.Instance.editingCards, CardItemBase.DisplayType.DeckEdit, count, SingletonMonoBehaviour<UserDataRepository>.Instance.editingDeck.LeaderCardId);
    }
}
