/*
 * Picks which repository array fills this row from the repository's current card list display
 * type: owned cards, gacha results or powerup cards, each shown with its matching item display
 * type.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;


public class CardItemGroupCardListPage : CardItemGroupBase, IScrollItem
{

    public void UpdateItem(int count)
    {
        // Any other display type leaves the children as they were.
        switch (SingletonMonoBehaviour<UserDataRepository>.Instance.cardListPageDisplayType) {
            case CardListPage.DisplayType.CardList:
                base.UpdateItems(SingletonMonoBehaviour<UserDataRepository>.Instance.displayingCards, CardItemBase.DisplayType.CardList, count);
                break;
            case CardListPage.DisplayType.GachaResult:
                base.UpdateItems(SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGachaResults, CardItemBase.DisplayType.GachaResult, count);
                break;
            case CardListPage.DisplayType.CardPowerupList:
                base.UpdateItems(SingletonMonoBehaviour<UserDataRepository>.Instance.displayingEvolutionCards, CardItemBase.DisplayType.CardPowerupList, count);
                break;
        }
    }
}
