/*
 * Row in the solo story list. UpdateItem reads the quest at its index from displayingStoryQuests
 * or displayingPartnerQuests, chosen by the repository's soloStoryListPageDisplayType. It shows
 * the name, badge, next sprite, lock text and images, and stores the index and quest state. Both
 * buttons ignore state 3, set viewAdvMode and ask the parent page to start the story at the cached
 * index. UpdateItem must run before a tap so that the index and state match the row on screen.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class StoryItem : MonoBehaviour, IScrollItem
{
    [SerializeField]
    private SoloStoryListPage _parent;

    [SerializeField]
    private Text _titleText;

    [SerializeField]
    private Text _lockText;

    [SerializeField]
    private UI_SpriteSwitch _badge;

    [SerializeField]
    private UI_SpriteSwitch _next;

    [SerializeField]
    private Image _icon;

    [SerializeField]
    private Image _item;

    [SerializeField]
    private GameObject _lock;

    [SerializeField]
    private GameObject _mask;

    [SerializeField]
    private Button _button;

    [SerializeField]
    private Button _advOnly;

    /// <summary>
    /// Row index in the current display list, shared by UpdateItem, OnAdv and the StartStory call.
    /// </summary>
    private int _indexCache;

    /// <summary>
    /// Quest state from the last UpdateItem. States 0 and 2 get badges, 2 also switches the next
    /// sprite and enables ADV-only playback, and 3 locks the row.
    /// </summary>
    private int state;

    void Start()
    {
        _button.OnClickAsObservable().Subscribe(_ =>
        {
            // State 3 is locked, so a tap on the main button does nothing.
            if (state != 3)
            {
                // 共通処理
                SingletonMonoBehaviour<UserDataRepository>.Instance.viewAdvMode = false;
                OnAdv();
            }
        })
        .AddTo(this.gameObject);
        _advOnly.OnClickAsObservable().Subscribe(_ =>
        {
            switch (state)
            {
                // In state 2 the ADV-only button sets viewAdvMode to true and plays the ADV only.
                // In every other unlocked state it acts like the main button.
                case 2:
                    SingletonMonoBehaviour<UserDataRepository>.Instance.viewAdvMode = true;
                    OnQuestStartTask(true);
                    break;
                case 3:
                    // Locked quests ignore taps here as well.
                    break;
                default:
                    // 共通処理
                    SingletonMonoBehaviour<UserDataRepository>.Instance.viewAdvMode = false;
                    OnAdv();
                    break;
            }
        })
        .AddTo(this.gameObject);
    }

    private void OnAdv()
    {
        // In chapter mode the quest model decides ADV-only play; in partner mode isPlayAdvOnly is
        // always false. Any other display type starts nothing.
        switch (SingletonMonoBehaviour<UserDataRepository>.Instance.soloStoryListPageDisplayType)
        {
            case SoloStoryListPage.DisplayType.Chapter:
                var userQuestModel = SingletonMonoBehaviour<UserDataRepository>.Instance.displayingStoryQuests[_indexCache];
                OnQuestStartTask(userQuestModel.IsPlayAdvOnly());
                break;
            case SoloStoryListPage.DisplayType.Partner:
                OnQuestStartTask();
                break;
        }
    }


    private void OnQuestStartTask(bool isPlayAdvOnly = false)
    {
        // The coroutine runs on this row, so the parent's StartStory stops if the row is
        // deactivated.
        StartCoroutine(_parent.StartStory(_indexCache, isPlayAdvOnly));
    }


    public void UpdateItem(int count)
    {
        _indexCache = count;
        // The empty defaults remain if the display type matches neither case, and state then keeps
        // its value from the previous call.
        string name = string.Empty;
        string iconImaPath = string.Empty;
        string itemImagePath = string.Empty;
        string releaseCondition = string.Empty; // 開放条件

        switch (SingletonMonoBehaviour<UserDataRepository>.Instance.soloStoryListPageDisplayType)
        {
            case SoloStoryListPage.DisplayType.Chapter:
                var userQuestModel = SingletonMonoBehaviour<UserDataRepository>.Instance.displayingStoryQuests[_indexCache];
                name = userQuestModel.GetQuestMaster().Name;
                iconImaPath = userQuestModel.GetQuestMaster().ImgPath;
                itemImagePath = userQuestModel.ImgPath;
                releaseCondition = userQuestModel.GetQuestMaster().ReleaseCondition;
                state = userQuestModel.State;
                break;
            case SoloStoryListPage.DisplayType.Partner:
                var userPartnerQuestModel = SingletonMonoBehaviour<UserDataRepository>.Instance.displayingPartnerQuests[_indexCache];
                name = userPartnerQuestModel.GetQuestMaster().Name;
                iconImaPath = userPartnerQuestModel.GetQuestMaster().ImgPath;
                itemImagePath = userPartnerQuestModel.ImgPath;
                releaseCondition = userPartnerQuestModel.GetQuestMaster().ReleaseCondition;
                state = userPartnerQuestModel.State;
                break;
        }

        _titleText.text = name;

        // Any state other than 0 or 2 hides the badge.
        switch (state)
        {
            // 未チャレンジ
            case 0:
                _badge.Change(0);
                _badge.gameObject.SetActive(true);
                break;

            // フルオープン済み
            case 2:
                _badge.Change(1);
                _badge.gameObject.SetActive(true);
                break;
            default:
                _badge.gameObject.SetActive(false);
                break;
        }

        switch (state)
        {
            case 2:
                _next.Change(1);
                break;
            default:
                _next.Change(0);
                break;
        }

        // ロック中
        switch (state)
        {
            case 3:
                // Locked rows show the quest master's release condition; all other states hide
                // both the lock overlay and its text.
                _lockText.text = releaseCondition;

                _lock.SetActive(true);
                _lockText.gameObject.SetActive(true);
                break;
            default:
                _lock.SetActive(false);
                _lockText.gameObject.SetActive(false);
                break;
        }

        // The icon comes from the quest master and the item image from the user quest model; both
        // loads start without waiting.
        SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(iconImaPath, ImageSize.UnSpecified, _icon).Subscribe();
        SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(itemImagePath, ImageSize.UnSpecified, _item).Subscribe();
    }
}
