/*
 * Renders one row of a recycled mission list. UpdateItem takes a row index, reads the mission at
 * that position from the repository's displayingMissions list and caches it. It then sets the
 * images, status flags, progress text and slider, deadline and reward from that mission. The
 * receive and info buttons are wired once in Start and act on whatever model the latest UpdateItem
 * cached, so a reused row forwards its current mission. Receiving is handed to the page's Receive
 * coroutine, which runs on this component.
 */
using System;
using Sifas.EnumDefine;
using Sifas.MasterDataSchema.Type;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

public class MissionItem : MonoBehaviourBase, IScrollItem
{
    [SerializeField] private Image _charaImg;
    [SerializeField] private Image _itemImg;
    [SerializeField] private Image _infoIcon;

    [SerializeField] private GameObject _clear;
    [SerializeField] private GameObject _lock;
    [SerializeField] private GameObject _new;

    [SerializeField] private Text _name;
    [SerializeField] private Text _content;
    [SerializeField] private Text _pg;
    [SerializeField] private Text _num;
    [SerializeField] private Text _dateTime;

    [SerializeField] private Slider _slider;
    [SerializeField] private Button _receive;
    [SerializeField] private Button _info;

    [SerializeField] private MissionPage _missionPage;

    /// <summary>
    /// Mission this row currently shows; UpdateItem replaces it on each call and both button
    /// handlers read it.
    /// </summary>
    private UserMissionModel _modelCache;

    private void Start()
    {
        _receive.OnClickAsObservable().Subscribe(_ =>
        {
            StartCoroutine(_missionPage.Receive(_modelCache));
        }).AddTo(gameObject);
        _info.OnClickAsObservable().Subscribe(_ =>
        {
            OnClickItemDetail(_modelCache.ItemType, _modelCache.ItemId);
        }).AddTo(gameObject);
    }

    public void UpdateItem(int count)
    {
        // count is a position in displayingMissions, not a quantity.
        _modelCache = UserDataRepository.Instance.displayingMissions[count];
        AssetLoader.Instance.SetTextureAsObservable(_modelCache.ImgPath, ImageSize.UnSpecified, _charaImg).Subscribe();
        _new.SetActive(_modelCache.IsNew());
        _clear.SetActive(_modelCache.IsClear());
        _lock.SetActive(_modelCache.IsNotRelease());
        _name.text = _modelCache.Name;
        _content.text = _modelCache.Content;
        // With ExecNumber 3 and ClearNumber 10 this shows "3/10" and puts the slider at 3 of a
        // maximum of 10.
        _pg.text = $"{_modelCache.ExecNumber}/{_modelCache.ClearNumber}";
        // maxValue is set before value because a Slider clamps its value to its current range; in
        // the reverse order a value above the old maximum would be cut down.
        _slider.maxValue = _modelCache.ClearNumber;
        _slider.value = _modelCache.ExecNumber;
        _slider.gameObject.SetActive(_modelCache.IsRunning());
        _receive.gameObject.SetActive(_modelCache.CanReceive());

        // DateTime.Parse reads EndDatetime with the current culture and throws if it cannot parse
        // it; the shown form has an unpadded month, a two-digit day and a 24-hour hour.
        var endDate = DateTime.Parse(_modelCache.EndDatetime);
        _dateTime.text = $"{endDate.ToString("M/dd H:mm")} まで";
        // The deadline text is always filled, but its parent container is visible only for
        // missions whose Type is 3.
        _dateTime.transform.parent.gameObject.SetActive(_modelCache.Type == 3);
        
        AssetLoader.Instance.SetTextureAsObservable(_itemImg, _modelCache.ItemType, _modelCache.ItemId,
            ImageSize.UnSpecified).Subscribe();
        _num.text = $"x{_modelCache.Num}";

        // IsEnableInfo controls both the icon and the Button component, so with it off the info
        // button ignores taps.
        _infoIcon.gameObject.SetActive(_modelCache.IsEnableInfo());
        _info.enabled = _modelCache.IsEnableInfo();
    }
}
