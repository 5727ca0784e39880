/*
 * Renders one notice row for a notification dialog in one of two layouts. When the note field is
 * blank, the row shows the title with an arrow over a fixed background sprite; otherwise it shows
 * an image loaded from the note path. IScrollItem.UpdateItem takes the model by index from
 * displayingNotifications, while UpdateContent takes a model directly and resizes the whole row to
 * the loaded texture rather than sizing the image. Both mark the row new unless the parent's
 * idList holds its id, and both reformat start_datetime. A tap hides the new marker and asks the
 * parent to show the notice's HTML.
 */
using System;
using MessagePack;
using Sifas.EnumDefine;
using Sifas.MasterDataSchema;
using Sifas.MasterDataSchema.Type;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Utf8Json;
using Button = UnityEngine.UI.Button;

public class NotificationItem : MonoBehaviour, IScrollItem
{
    [SerializeField] private Sprite _bgImg; //背景画像

    [SerializeField] private Image _bg; //背景
    [SerializeField] private Image _new; //新着
    [SerializeField] private Image _arrow; //矢印

    [SerializeField] private Text _text;
    [SerializeField] private Text _dateTIme;

    [SerializeField] private Button _submit;

    [SerializeField] private NotificationDialog _parent; //親 調整用
    /// <summary>
    /// Notice last bound to this row; the tap handler reads it, so a tap opens the most recently
    /// bound notice.
    /// </summary>
    private TronModel _modelCache;

    private void Start()
    {
        //viewer表示
        _submit.OnClickAsObservable().Subscribe(_ =>
        {
            _new.gameObject.SetActive(false);
            _parent.DisplayHtml(_modelCache);
        }).AddTo(gameObject);
    }

    /// <summary>
    /// Explicit interface implementation, so it can be called only through an IScrollItem
    /// reference.
    /// </summary>
    void IScrollItem.UpdateItem(int count)
    {
        //モデル更新
        _modelCache = UserDataRepository.Instance.displayingNotifications.list[count];
        //新着
        _new.gameObject.SetActive(!_parent.idList.Contains(_modelCache.id));
        //時間
        var year = _modelCache.start_datetime.Substring(0, 4);
        var month = _modelCache.start_datetime.Substring(4, 2);
        var day = _modelCache.start_datetime.Substring(6, 2);
        var hour = _modelCache.start_datetime.Substring(8, 2);
        var minutes = _modelCache.start_datetime.Substring(10, 2);
        // start_datetime must hold at least 12 characters laid out as year (4), month, day, hour
        // and minute (2 each); Substring throws on shorter strings. The pieces are rejoined into a
        // slash-and-colon form that DateTime.Parse can read, then shown with an unpadded month.
        var s = DateTime.Parse($"{year}/{month}/{day} {hour}:{minutes}");
        _dateTIme.text = s.ToString("yyyy/M/dd HH:mm");

        // Only spaces are trimmed, so a note made of tabs or newlines takes the image branch; note
        // must not be null.
        if (string.IsNullOrEmpty(_modelCache.note.Trim(' ')))
        {
            // The text layout puts back the default background sprite and shows the arrow and the
            // title.
            _bg.sprite = _bgImg;
            _arrow.gameObject.SetActive(true);
            _text.gameObject.SetActive(true);
            _text.text = _modelCache.title;
        }
        else
        {
            _arrow.gameObject.SetActive(false);
            _text.gameObject.SetActive(false);
            AssetLoader.Instance.TextureAsObservable(_modelCache.note, ImageSize.UnSpecified, _bg)
                .Subscribe(x =>
                {
                    // Runs once the texture has loaded: with aspect preserved, SetNativeSize sizes
                    // the image's RectTransform to the loaded image's pixel size.
                    _bg.enabled = false;
                    _bg.preserveAspect = true;
                    _bg.SetNativeSize();
                    _bg.enabled = true;
                });
        }
    }

    public void UpdateContent(TronModel model)
    {
        //モデル更新
        _modelCache = model;
        //新着
        _new.gameObject.SetActive(!_parent.idList.Contains(_modelCache.id));
        //時間
        var year = _modelCache.start_datetime.Substring(0, 4);
        var month = _modelCache.start_datetime.Substring(4, 2);
        var day = _modelCache.start_datetime.Substring(6, 2);
        var hour = _modelCache.start_datetime.Substring(8, 2);
        var minutes = _modelCache.start_datetime.Substring(10, 2);
        var s = DateTime.Parse($"{year}/{month}/{day} {hour}:{minutes}");
        _dateTIme.text = s.ToString("yyyy/M/dd HH:mm");

        if (string.IsNullOrEmpty(_modelCache.note.Trim(' ')))
        {
            _bg.sprite = _bgImg;
            _arrow.gameObject.SetActive(true);
            _text.gameObject.SetActive(true);
            _text.text = _modelCache.title;
        }
        else
        {
            _arrow.gameObject.SetActive(false);
            _text.gameObject.SetActive(false);
            AssetLoader.Instance.TextureAsObservable(_modelCache.note, ImageSize.UnSpecified, _bg)
                .Subscribe(x =>
                {
                    // Here the row's own RectTransform takes the texture's pixel width and height,
                    // so the row becomes the size of the banner.
                    RectTransform rect =  gameObject.GetComponent<RectTransform>();
                    rect.sizeDelta = new Vector2(_bg.mainTexture.width, _bg.mainTexture.height);
                });
        }
    }
}
