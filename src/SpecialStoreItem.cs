/*
 * Scroll entry for one box gacha in the special store. UpdateItem reads the model at its index
 * from the parent page and shows name, icon, price and end date. The buy, detail and reset buttons
 * each start the matching coroutine on the parent with that model.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System;

public class SpecialStoreItem : MonoBehaviour, IScrollItem
{

    [SerializeField]
    private SpecialStorePage _parent;

    // 購入ボタン
    [SerializeField]
    private Button _buy;

    // 詳細
    [SerializeField]
    private Button _detail;

    // リセットボタン
    [SerializeField]
    private Button _reset;

    // アイテムのアイコン
    [SerializeField]
    private Image _itemIcon;

    // アイテムの名前
    [SerializeField]
    private Text _itemName;

    // 値段
    [SerializeField]
    private Text _price;

    // 終了日付
    [SerializeField]
    private Text _endDate;

    /// <summary>
    /// Replaced on each UpdateItem, so every button acts on the row as currently shown.
    /// </summary>
    private BoxGachaModel model;

    void Start()
    {
        _buy.OnClickAsObservable().Subscribe(_ =>
        {
            // The coroutine runs on this item's MonoBehaviour, so it stops if this GameObject is
            // deactivated or destroyed.
            StartCoroutine(_parent.OnBuy(model));
        }).AddTo(this.gameObject);

        _detail.OnClickAsObservable().Subscribe(_ =>
        {
            StartCoroutine(_parent.OnShowContent(model));
        }).AddTo(this.gameObject);

        _reset.OnClickAsObservable().Subscribe(_ =>
        {
            StartCoroutine(_parent.OnReset(model));
        }).AddTo(this.gameObject);
    }

    void IScrollItem.UpdateItem(int count)
    {
        // The reset button appears only when Configs.IsDevelop is true.
        _reset.gameObject.SetActive(Configs.IsDevelop);
        var index = count;
        model = _parent.GetModel(index);

        _itemName.text = $"{model.Name}";
        SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(model.IconImaPath, ImageSize.UnSpecified, _itemIcon).Subscribe();
        _price.text = $"{model.Num}";
        // EndDate is parsed with the current culture. The M/dd H:mm format shows month and hour
        // without leading zeros and day and minutes with two digits.
        var tmpEndDate = DateTime.Parse(model.EndDate);
        _endDate.text = $"{tmpEndDate.ToString("M/dd H:mm")}まで";
    }
}
