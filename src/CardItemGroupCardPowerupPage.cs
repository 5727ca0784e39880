/*
 * Fills this row from the repository's displayed material cards, shown in CardPowerup style.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class CardItemGroupCardPowerupPage : CardItemGroupBase, IScrollItem
{
    public void UpdateItem(int count)
	{
        base.UpdateItems(SingletonMonoBehaviour<UserDataRepository>.Instance.displayingMaterialCards, CardItemBase.DisplayType.CardPowerup, count);
    }
}
