/*
 * Fills this row with the card masters of the displayed gacha content, shown in GachaContent
 * style.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class CardItemGroupGachaContentDialog : CardItemGroupBase, IScrollItem
{
    public void UpdateItem(int count)
	{
        base.UpdateItems(SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGachaContent.GetCardMasters(), CardItemBase.DisplayType.GachaContent, count);
    }
}
