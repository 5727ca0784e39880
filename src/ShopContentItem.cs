/*
 * A scroll-list row for one shop entry. The list calls UpdateItem with an index, which caches that
 * entry from the shared user-data shops list and fills the title, message, price and visuals. The
 * purchase button hands the cached entry to the parent page's Buy coroutine. Entries with
 * four-digit Ids get the alternate sprite set and a day-count message, and also write the shared
 * purchasedStone flag.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UniRx;

public class ShopContentItem : MonoBehaviour, IScrollItem
{
    /// <summary>タイトル</summary>
    [SerializeField]
    Text _title = null;

    /// <summary>メッセージ</summary>
    [SerializeField]
    Text _message = null;

    /// <summary>価格</summary>
    [SerializeField]
    Text _price = null;

    /// <summary>購入ボタン</summary>
    [SerializeField]
    Button _submit = null;

    /// <summary>親</summary>
    [SerializeField]
    ShopContentPage _parent = null;

    /// <summary>非表示オブジェクト</summary>
    [SerializeField]
    GameObject _disable = null;

    /// <summary>背景</summary>
    [SerializeField]
    UI_SpriteSwitch _bg = null;

    /// <summary>枠</summary>
    [SerializeField]
    UI_SpriteSwitch _frame = null;

    /// <summary>アイコン</summary>
    [SerializeField]
    UI_SpriteSwitch _icon = null;

    #region パッケージ表示用

    /// <summary>キャッシュ用変数</summary>
    UserShopModel _modelCache = null;

    void Start()
    {
        _submit.OnClickAsObservable().Subscribe(_ =>
        {
            // Buys whichever entry UpdateItem cached last, so a recycled row always buys the entry
            // it currently shows.
            StartCoroutine(_parent.Buy(_modelCache));
        }).AddTo(this.gameObject);
    }
    void IScrollItem.UpdateItem(int count)
    {

        _modelCache = UserDataRepository.Instance.shops[count];

        int id_len = _modelCache.Id.ToString().Length;

        // Counts decimal digits: Id 1234 gives 4 and takes this branch, while 123 or 12345 do not.
        if (id_len == 4)
        {
            //生命の滴
            _bg.Change(1);
            _frame.Change(1);
            _icon.Change(1);
            if (_modelCache.StoneRestDay == -1)
            {
                UserDataRepository.Instance.purchasedStone = false;
                _message.text = _modelCache.Description;
                _submit.interactable = true;
                _submit.GetComponent<UI_SpriteSwitch>().Change(0);
            }
            else
            {
                // A value of 6 or less keeps the button enabled; 7 or more disables it and sets
                // purchasedStone, so the flag reflects the last four-digit row updated.
                if (_modelCache.StoneRestDay <= 6)
                {
                    //購入済み
                    UserDataRepository.Instance.purchasedStone = false;
                    _message.text = string.Format(LangaugeManager.Instance.LocalizeText("Shop_StoneText2"), _modelCache.StoneRestDay, 300);
                    _submit.interactable = true;
                    _submit.GetComponent<UI_SpriteSwitch>().Change(0);
                }
                else
                {
                    UserDataRepository.Instance.purchasedStone = true;
                    _message.text = string.Format(LangaugeManager.Instance.LocalizeText("Shop_StoneText2"), _modelCache.StoneRestDay, 300);
                    _submit.interactable = false;
                    _submit.GetComponent<UI_SpriteSwitch>().Change(1);
                }
            }
        }
        else
        {
            // Rows are reused across entries, so every visual is reset to state 0 here.
            _submit.interactable = true;
            _submit.GetComponent<UI_SpriteSwitch>().Change(0);
            _bg.Change(0);
            _frame.Change(0);
            _icon.Change(0);
            _message.text = _modelCache.Description;
        }


        _title.text = _modelCache.Name;
        // Groups thousands, e.g. 1200 shows as ¥1,200.
        _price.text = string.Format("¥{0:#,0}", _modelCache.Price);
        // The overlay is shown unless IsPossible equals exactly 1.
        _disable.SetActive(!(_modelCache.IsPossible == 1));
    }

    #endregion
}
