/*
 * Row for one prize in a box gacha's content list. OnRefreshElement gets the model for the row's
 * index from the parent dialog and fills in quantity, remaining count and appearance rate. It then
 * shows either a card view or an icon and sets a frame sprite and label according to item type.
 * The info button is turned on only for cards, sleeves and emotes, and it passes the row's item
 * type and id back to the parent's OnInfo.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System.Linq;

public class SpecialStoreContentItem : MonoBehaviour
{

    [SerializeField]
    private SpecialStoreContentDialog _parent;

    // 在庫切れ画像
    [SerializeField]
    private GameObject _soldout;

    // カード用
    [SerializeField]
    private CardItemBase _cardItem;

    // アイテム用のアイコン
    [SerializeField]
    private Image _icon;

    // 情報ボタン
    [SerializeField]
    private Button _info;

    // 名前テキスト
    [SerializeField]
    private Text _name;

    // 数量テキスト
    [SerializeField]
    private Text _num;
    // 在庫テキスト
    [SerializeField]
    private Text _stock;
    // 出現率テキスト
    [SerializeField]
    private Text _rate;

    [SerializeField]
    private UI_SpriteSwitch _frame;

    private int index;

    /// <summary>
    /// Replaced on each refresh, so the info handler always uses the model of the row as currently
    /// shown.
    /// </summary>
    private BoxGachaDetailModel model;

    void Start()
    {
        _info.OnClickAsObservable().Subscribe(_ => { _parent.OnInfo(model.ItemType, model.ItemId); }).AddTo(this.gameObject);
    }

    public void OnRefreshElement(LayoutElementEx element)
    {
        index = element.index;
        model = _parent.GetModel(index);

        _info.gameObject.SetActive(false);

        // The quantity badge appears only for quantities of 2 or more, though its text is set even
        // for 1.
        _num.transform.parent.gameObject.SetActive(model.Num >= 2);
        _num.text = $"×{model.Num}";
        // A Rest of -1 shows the infinity sign; any other value is printed as it is.
        _stock.text = model.Rest == -1 ? "あと∞回" : $"あと{model.Rest}回";
        _rate.text = $"出現率：{model.Rate}%";

        // The icon, card view and info button are all hidden first so each case turns on only what
        // it needs; otherwise a recycled row would keep the previous item's visuals.
        _icon.gameObject.SetActive(false);
        _cardItem.gameObject.SetActive(false);

        // Types 10 and 11 share frame 4 and one label. Unlisted types use frame 0 with an empty
        // name and the generic icon loader keyed by type and id.
        switch (model.ItemType)
        {
            case 1:
                // ticket
                _frame.Change(0);
                _name.text = "チケット";
                _icon.gameObject.SetActive(true);
                SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(_icon, model.ItemType, model.ItemId).Subscribe();
                break;
            case 2:
                // card
                _frame.Change(1);
                _name.text = "カード";
                _cardItem.gameObject.SetActive(true);
                _info.gameObject.SetActive(true);
                // Card, sleeve, costume and emote art come from master data matched by ItemId.
                // Tickets, types 10 and 11 and the default case use the loader overload that finds
                // the texture from type and id.
                var card = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterCards.FirstOrDefault(x => x.CardId == model.ItemId);
                _cardItem.SetInformation(card, CardItemBase.DisplayType.GachaContentPickup, true);
                break;
            case 4:
                // sleeve
                _frame.Change(2);
                _name.text = "スリーブ";
                _icon.gameObject.SetActive(true);
                _info.gameObject.SetActive(true);
                var sleeve = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterCardSleeves.FirstOrDefault(x => x.Id == model.ItemId);
                SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(sleeve.ImgPath, ImageSize.L, _icon).Subscribe();
                break;
            case 9:
                // costume
                _frame.Change(3);
                _name.text = "衣装";
                _icon.gameObject.SetActive(true);
                var costume = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterPartnerCostumes.FirstOrDefault(x => x.Id == model.ItemId);
                SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(costume.ImgPath, ImageSize.S, _icon).Subscribe();
                break;
            case 10:
            case 11:
                _frame.Change(4);
                _name.text = "夜光石";
                _icon.gameObject.SetActive(true);
                SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(_icon, model.ItemType, model.ItemId).Subscribe();
                break;
            case 12:
                // emote
                _frame.Change(5);
                _info.gameObject.SetActive(true);
                _name.text = "エモート";
                _icon.gameObject.SetActive(true);
                var emote = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterEmotes.FirstOrDefault(x => x.EmoteId == model.ItemId);
                SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(emote.ImgPath, ImageSize.UnSpecified, _icon).Subscribe();
                break;
            default:
                _frame.Change(0);
                _name.text = string.Empty;
                _icon.gameObject.SetActive(true);
                SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(_icon, model.ItemType, model.ItemId).Subscribe();
                break;
        }

        // Sold out shows only when Rest is exactly 0, so the -1 unlimited value never triggers it.
        _soldout.SetActive(model.Rest == 0);
    }
}
