/*
 * Renders one gift row. UpdateItem reads the present at the given index from displayingPresents
 * and shows the item name with its count, the message, an image and a localized label with a time.
 * State 1 shows the receive deadline and the receive button; any other state shows when the gift
 * was received and hides the button. The button, wired once in Start, runs the page's Receive
 * coroutine for the cached present.
 */
using System;
using Sifas.EnumDefine;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

public class PresentBoxItem : MonoBehaviour, IScrollItem
{
    [SerializeField] private Button _receive;    
    [SerializeField] private Text _itemtext;
    [SerializeField] private Text _message;
    [SerializeField] private Text _limitTitle;
    [SerializeField] private Text _limit;
    [SerializeField] private Image _item;

    [SerializeField] private PresentBoxPage _presentPage;

    private UserPresentBoxModel _modelCache;

    private void Start()
    {
        _receive.OnClickAsObservable().Subscribe(_ =>
        {
            StartCoroutine(_presentPage.Receive(_modelCache));
        }).AddTo(gameObject);
    }


    public void UpdateItem(int count)
    {
        _modelCache = UserDataRepository.Instance.displayingPresents[count];
        // Name and count are joined with no space, so a name followed by count 50 reads "namex50".
        _itemtext.text = $"{_modelCache.ItemName}x{_modelCache.Num}";
        _message.text = _modelCache.Text;
        if (_modelCache.State == 1)
        {
            _limitTitle.text = LangaugeManager.Instance.LocalizeText("PresentBoxText_ReceiveLimit");
            _limit.text = $"{GetDateTimeOffset(_modelCache.ReceiptDt):MM/dd HH:mm}";
        }
        else
        {
            _limitTitle.text = LangaugeManager.Instance.LocalizeText("PresentBoxText_ReceivedTime");
            _limit.text = $"{GetDateTimeOffset(_modelCache.UpdatedAt):MM/dd HH:mm}";
        }

        AssetLoader.Instance.SetTextureAsObservable(_item, _modelCache.ItemType, _modelCache.ItemId, ImageSize.UnSpecified).Subscribe();
        _receive.gameObject.SetActive(_modelCache.State == 1);
    }

    /// <summary>
    /// Turns Unix seconds into local time by adding them to the UTC epoch and converting; 3600 is
    /// one hour past the epoch in UTC before the shift to local time.
    /// </summary>
    public DateTime GetDateTimeOffset(uint timestamp)
    {
        return new DateTime(1970, 01, 01,00,00,00,DateTimeKind.Utc)
            .AddSeconds(timestamp)
            .ToLocalTime();
    }
}
