/*
 * Shows a Christmas event dialog in one of two layouts, chosen by the DisplayType passed through
 * SetReceivableData: a home panel, or a reward panel with the item icon and a name line. In either
 * layout the eventId picks the background sprite index. Both close buttons and the back button
 * record No.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System;
using Layout;
using TMPro;
using Extensions;
using System.Linq;

/// <summary>
/// Payload handed to EventChristmasDialog through IDataReceiver; rewardModel is read only in the
/// Reward layout.
/// </summary>
public class EventChristmasDialogData : ReceivableDataBase
{
    public EventChristmasDialog.DisplayType displayType;
    public EventChristmasGetSockRewardModel rewardModel;
    public int eventId;
}

public class EventChristmasDialog : DialogPresenter, IBackButton, IDataReceiver
{
    [SerializeField]
    private Button _cancel1;
    [SerializeField]
    private Button _cancel2;
    /// <summary>
    /// Index 0 is the home panel and index 1 the reward panel, so the array needs at least two
    /// entries.
    /// </summary>
    [SerializeField]
    private GameObject[] _objects;
    
    [SerializeField]
    private Image _itemIcon;
    [SerializeField]
    private Text _itemName;
    [SerializeField]
    private UI_SpriteSwitch homeBG;
    [SerializeField]
    private UI_SpriteSwitch rewardBG;

    private DisplayType displayType;
    private EventChristmasGetSockRewardModel rewardModel;

    private int eventId;

    public enum DisplayType
    {
        Home,
        Reward
    }

    private void Start()
    {
        _cancel1.OnClickAsObservable().Subscribe(_ => OnCancel()).AddTo(gameObject);
        _cancel2.OnClickAsObservable().Subscribe(_ => OnCancel()).AddTo(gameObject);
    }

    private void OnCancel()
    {
        _decisionType = DecisionType.No;
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();
        switch (displayType)
        {
            case DisplayType.Home:
                // Sprite index 1 for event id 204 and 0 for every other id; rewardBG below follows
                // the same rule.
                homeBG.Change(eventId == 204 ? 1 : 0);
                _objects[0].SetActive(true);
                _objects[1].SetActive(false);
                break;
            case DisplayType.Reward:
                rewardBG.Change(eventId == 204 ? 1 : 0);
                _objects[0].SetActive(false);
                _objects[1].SetActive(true);
                // Loads the icon by item type and id rather than by path.
                AssetLoader.Instance.SetTextureAsObservable(_itemIcon, rewardModel.ItemType, rewardModel.ItemId).Subscribe();
                // For item type 2, the ruby reading is looked up in MasterCards by CardId.
                // FirstOrDefault returns null when no card matches, and reading Ruby from it then
                // throws.
                if (rewardModel.ItemType == 2)
                {
                    var ruby = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterCards.FirstOrDefault(x => x.CardId == rewardModel.ItemId).Ruby;
                    if (string.IsNullOrEmpty(ruby))
                    {
                        _itemName.text = string.Format("{0} x{1}", rewardModel.ItemName, rewardModel.Num);
                    }
                    else
                    {
                        // With a ruby, e.g. name X, ruby Y and Num 3, the text becomes
                        // X<size=15>(Y)</size> x3, which sets the ruby at font size 15 through
                        // rich text.
                        _itemName.text = string.Format("{0}<size=15>({1})</size> x{2}", rewardModel.ItemName, ruby, rewardModel.Num);
                    }
                }
                else
                {
                    _itemName.text = string.Format("{0} x{1}", rewardModel.ItemName, rewardModel.Num);
                }
                break;
        }
    }

    void IBackButton.OnBack()
    {
        OnCancel();
    }

    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        this.displayType = (data as EventChristmasDialogData).displayType;
        this.rewardModel = (data as EventChristmasDialogData).rewardModel;
        this.eventId = (data as EventChristmasDialogData).eventId;
    }
}
