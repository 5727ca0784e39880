/*
 * Lists the entries of a box gacha and opens a detail dialog for a chosen item. SetReceivableData
 * stores the detail array, OnShowStart creates one scroll element per entry, and GetModel returns
 * the entry at an index. OnInfo opens a card, sleeve or emote, or reward detail dialog and sets
 * isShowDialog. While that flag is set, OnShowStart does not build the list again, and closing
 * this dialog clears the flag.
 */
using System;
using UniRx;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;
using UnityEngine.UI.Extensions;
using GameUtil;

public class SpecialStoreContentDialogData : ReceivableDataBase
{
    public BoxGachaDetailModel[] details;
}

public class SpecialStoreContentDialog : DialogPresenter, IBackButton, IDataReceiver
{
    [SerializeField]
    private Button _close;
    [SerializeField]
    private ItemScrollView _itemScrollView;

    /// <summary>
    /// Set by OnInfo after it opens a child dialog and cleared by OnCancel; while it is true,
    /// OnShowStart skips CreateElements.
    /// </summary>
    private bool isShowDialog;

    private int setItemId;
    private BoxGachaDetailModel[] details;

    private void Start()
    {
        _close.OnClickAsObservable()
            .Subscribe(_ =>
            {
                OnCancel();
            }).AddTo(this.gameObject);
    }

    private void OnCancel()
    {
        isShowDialog = false;
        SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
    }

    public BoxGachaDetailModel GetModel(int index)
    {
        // The index must lie in 0 to details.Length - 1, or array indexing throws
        // IndexOutOfRangeException.
        return details[index];
    }

    // アイコン
    public void OnInfo(int itemType, int itemId)
    {
        // Type 2 makes the card the displayed gacha's only pickup card before opening card detail.
        // Types 4 and 12 share the sleeve detail dialog, which branches on the type itself. Type 6
        // passes every title whose RewardGroupId equals itemId. Any other type opens nothing and
        // leaves the flag as it was.
        switch (itemType)
        {
            case 2:
                var _cachecard = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterCards.FirstOrDefault(x => x.CardId == itemId);
                SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.PickupCards = new[] { _cachecard.CardId };
                SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.CardDetail, new CardDetailDialogData { displayType = CardItemBase.DisplayType.GachaContentPickup, cardMaster = _cachecard }, false);
                isShowDialog = true;
                break;
            case 4:
            case 12:
                SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.SleeveDetail, new SleeveDetailDialogData { itemId = itemId, itemType = itemType }, false);
                isShowDialog = true;
                break;
            case 6:
                SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.RewardDetail, new RewardDetailDialogData { models = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterTitles.Where(x => x.RewardGroupId == itemId).ToArray() }, false);
                isShowDialog = true;
                break;
            default:
                break;
        }
    }

    // 表示開始
    protected override void OnShowStart()
    {
        base.OnShowStart();

        if (isShowDialog)
        {
            return;
        }

        _itemScrollView.CreateElements(details.Length);
    }

    // UI前後
    void IBackButton.OnBack()
    {
        OnCancel();
    }

    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        details = (data as SpecialStoreContentDialogData).details;
    }
}
