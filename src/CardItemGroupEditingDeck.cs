/*
 * Fills this row from the user cards of the deck being edited and passes each item that deck's
 * leader card id.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class CardItemGroupEditingDeck : CardItemGroupBase, IScrollItem
{
    public void UpdateItem(int count)
    {
        base.UpdateItems(SingletonMonoBehaviour<UserDataRepository>.Instance.editingDeck.GetUserCardModels(), CardItemBase.DisplayType.DeckEdit, count, SingletonMonoBehaviour<UserDataRepository>.Instance.editingDeck.LeaderCardId);
    }
}
