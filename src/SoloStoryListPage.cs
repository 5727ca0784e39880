/*
 * Shows the solo story list for one chapter or one partner, and starts the chosen story by calling
 * the server and loading the adventure scene. Page data arrives through SetReceivableData into
 * _dataCache. OnShowStart uses it to filter and sort the quests, store the sorted array in
 * UserDataRepository and size the scroll list. StartStory then indexes that same array by item
 * position. For early main chapters it first checks whether the sound data is present and offers a
 * download before the start request. The isTask flag keeps one start running at a time.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using MiniJSON;
using System.Collections;
using Assets;
using cridecoder;
using System.Linq;
using UnityEngine.SceneManagement;
using awsS3;
using System.Collections.Generic;
using Utf8Json;

public class SoloStoryListPage : PagePresenter, IRightNavigationParts, IHelpParts, ILowerSubTitleParts, IBackButton, IDataReceiver, IBgEffect
{
    /// <summary>
    /// Scroll list whose item count is set from the filtered quest array in OnShowStart.
    /// </summary>
    [SerializeField]
    InfiniteScrollEx _scroll = null;
    /// <summary>
    /// Hidden on every show and made active only when the final-chapter condition in OnShowStart
    /// holds.
    /// </summary>
    [SerializeField]
    GameObject _multiObj = null;
    /// <summary>
    /// Active only while a sound download and its result dialog are in progress.
    /// </summary>
    [SerializeField]
    GameObject _mask = null;
    [SerializeField]
    Button _multi = null;
    [SerializeField]
    bool _debug = false;

    public enum DisplayType
    {
        Chapter,
        Partner
    }

    /// <summary>
    /// Set only by SetReceivableData; OnShowStart, OnHelp and GetSubTitle read it with no null
    /// check, so data must be received before the page is shown.
    /// </summary>
    SoloStoryListPageData _dataCache = null;
    /// <summary>
    /// Busy flag: while true, StartStory returns at once. It is cleared on each early exit and
    /// before the scene load.
    /// </summary>
    bool isTask = false;

    void Start()
    {
        // AddTo ties the subscription to this GameObject, so it is disposed when the object is
        // destroyed.
        _multi.OnClickAsObservable().Subscribe(_ => SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.MultiTop)).AddTo(gameObject);
    }

    /// <summary>
    /// Fetches the deck list and copies it into the user repository only after the request has
    /// yielded.
    /// </summary>
    public override System.Collections.IEnumerator OnPreShow()
    {
        ObservableYieldInstruction<DeckResponse> decksApi = ObservableClient.Get<DeckResponse>("decks", true);
        yield return decksApi;
        SingletonMonoBehaviour<UserDataRepository>.Instance.decks = decksApi.Result.Decks;
    }

    protected override void OnShowStart()
{
    base.OnShowStart();

        // One-shot flag, cleared before the appeal dialog opens so it shows once per setting.
        if(SingletonMonoBehaviour<UserDataRepository>.Instance.isStoryAppeal){
            SingletonMonoBehaviour<UserDataRepository>.Instance.isStoryAppeal = false;
            SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.Appeal, new AppealDialogData(){appealType = AppealDialog.AppealType.Story});
        }

        // Clears a busy flag left over from an earlier visit so the list is not blocked.
        isTask = false;

        _multiObj.SetActive(false);

        // Copied to the repository because StartStory reads the display type from there, not from
        // _dataCache.
        SingletonMonoBehaviour<UserDataRepository>.Instance.soloStoryListPageDisplayType = _dataCache.displayType;

        switch (_dataCache.displayType)
        {
            case DisplayType.Chapter:
                // Saves the new-story list as JSON under a fixed key and then clears it, so the
                // same list is written only once.
                if(SingletonMonoBehaviour<UserDataRepository>.Instance.newStoryList != null){
                    PlayerPrefs.SetString("LastSoloStories",JsonUtility.ToJson(SingletonMonoBehaviour<UserDataRepository>.Instance.newStoryList));
                    PlayerPrefs.Save();
                    SingletonMonoBehaviour<UserDataRepository>.Instance.newStoryList = null;
                }
                // ソート
                var sortedArray = SingletonMonoBehaviour<UserDataRepository>.Instance.quests
                    .Where(q => q.State != 4)
                    .Where(x => x.GetChapterMaster().Id == _dataCache.chapterId)
                    .OrderByDescending(x => x.QuestId)
                    .ToArray();
                // StartStory and DownloadTask index this array by scroll item position. Quests are
                // sorted by descending QuestId, so QuestIds 1, 2, 3 become [3, 2, 1] and index 0
                // is the highest.
                SingletonMonoBehaviour<UserDataRepository>.Instance.displayingStoryQuests = sortedArray;

                // Sets the item count first, then moves the scroll view back to its start.
                _scroll.RefreshItems(sortedArray.Count());
                _scroll.ResetNormalizedPosition();

                // Applies only when chapterId is at least the largest master chapter Id. The multi
                // entry then shows only if every quest across all chapters has State 2; All
                // returns true on an empty list.
                if(SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterChapters.Select(c=>c.Id).Max() <= _dataCache.chapterId){
                    var chapter7 = SingletonMonoBehaviour<UserDataRepository>.Instance.quests.All(q => q.State == 2);
                    if(chapter7){
                        _multiObj.SetActive(true);
                    }
                }
                break;

            case DisplayType.Partner:

                if(SingletonMonoBehaviour<UserDataRepository>.Instance.newPartnerStoryList != null){
                    PlayerPrefs.SetString("LastPartnerStories", JsonUtility.ToJson(SingletonMonoBehaviour<UserDataRepository>.Instance.newPartnerStoryList));
                    PlayerPrefs.Save();
                    SingletonMonoBehaviour<UserDataRepository>.Instance.newPartnerStoryList = null;
                }

                // ソート
                var sortedArray_partner = SingletonMonoBehaviour<UserDataRepository>.Instance.partnerQuests
                    .Where(p => p.State != 4)
                    .Where(x => x.GetQuestMaster().PartnerId == _dataCache.partnerId)
                    .OrderByDescending(x => x.QuestId)
                    .ToArray();
                // Same pattern as the chapter case, with partner quests filtered by the master
                // PartnerId; there is no multi check here.
                SingletonMonoBehaviour<UserDataRepository>.Instance.displayingPartnerQuests = sortedArray_partner;

                _scroll.RefreshItems(sortedArray_partner.Count());
                _scroll.ResetNormalizedPosition();
                break;
        }
    }

    /// <summary>
    /// index is a position in the array OnShowStart stored for the current display type;
    /// isPlayAdvOnly skips the confirm dialog. The flow is: confirm, optional sound check, start
    /// request, record progress in the repository, load the Adventure scene.
    /// </summary>
    public IEnumerator StartStory(int index, bool isPlayAdvOnly = false)
    {
        if (isTask)
        {
            yield break;
        }
        isTask = true;

        // Branches on the type stored by OnShowStart, so a start cannot mix a chapter index with
        // the partner array.
        if (SingletonMonoBehaviour<UserDataRepository>.Instance.soloStoryListPageDisplayType == DisplayType.Chapter)
        {
            var qModel = SingletonMonoBehaviour<UserDataRepository>.Instance.displayingStoryQuests[index];
            SingletonMonoBehaviour<UserDataRepository>.Instance.SetQuestData(qModel);

            if (!isPlayAdvOnly)
            {
                DialogPresenter dialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.Story, new StoryDialogData() { questModel = qModel });
                yield return dialog.WaitForDecide();
                SingletonMonoBehaviour<UIManager>.Instance.HideDialog();

                // Declining clears the busy flag so another item can be started.
                if (dialog.decisionType == DecisionType.No)
                {
                    isTask = false;
                    yield break;
                }
            }

            // The sound check runs only for chapter Ids below 4 and QuestId 3 or above. The key is
            // zero-padded to two digits, so chapter 2 gives "ADV_02".
            if(qModel.GetChapterMaster().Id < 4){
                string key = string.Format("ADV_{0:D2}",qModel.GetChapterMaster().Id);
                if(qModel.QuestId >= 3){
                    yield return StartCoroutine( SoundCheckTask(key,index));
                }
            }

            // The loading indicator is disposed as soon as the request finishes, before
            // DialogHandler shows any error; on error the busy flag is cleared and nothing else
            // changes.
            var api = ObservableClient.Get<QuestStartResponse>("story/start/main/" + SingletonMonoBehaviour<UserDataRepository>.Instance.displayingStoryQuests[index].QuestId);
            using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable())
            {
                yield return api;
            }
            yield return ObservableClient.DialogHandler(api);
            if (api.HasError)
            {
                isTask = false;
                yield break;
            }

            // The tracking event fires only when State is not 2, the same value that sets
            // isCleared below.
            if(qModel.State != 2){
                AppsflyerSettings.OnTracking(AppsFlyerEventType.Story_Start,qModel.QuestId);
            }
            SingletonMonoBehaviour<UserDataRepository>.Instance.lastPageType = UserDataRepository.LastPage_Type.Story_Main;
            SingletonMonoBehaviour<UserDataRepository>.Instance.storyLastId = SingletonMonoBehaviour<UserDataRepository>.Instance.displayingStoryQuests[index].QuestId;
            SingletonMonoBehaviour<UserDataRepository>.Instance.isCleared = (SingletonMonoBehaviour<UserDataRepository>.Instance.displayingStoryQuests[index].State == 2);
            // The start token from the response is kept alongside the last page type and quest Id
            // before the scene changes.
            SingletonMonoBehaviour<UserDataRepository>.Instance.token = api.Result.Quests.Token;
        }
        else if (SingletonMonoBehaviour<UserDataRepository>.Instance.soloStoryListPageDisplayType == DisplayType.Partner)
        {
            var pModel = SingletonMonoBehaviour<UserDataRepository>.Instance.displayingPartnerQuests[index];
            SingletonMonoBehaviour<UserDataRepository>.Instance.SetQuestData(pModel);

            if (!isPlayAdvOnly)
            {
                DialogPresenter dialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.Story, new StoryDialogData() { partnerQuestModel = pModel });
                yield return dialog.WaitForDecide();
                SingletonMonoBehaviour<UIManager>.Instance.HideDialog();

                if (dialog.decisionType == DecisionType.No)
                {
                    isTask = false;
                    yield break;
                }
            }

            var api = ObservableClient.Get<QuestStartResponse>("story/start/partner/" + SingletonMonoBehaviour<UserDataRepository>.Instance.displayingPartnerQuests[index].QuestId);
            using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable())
            {
                yield return api;
            }
            yield return ObservableClient.DialogHandler(api);
            if (api.HasError)
            {
                isTask = false;
                yield break;
            }

            if(pModel.State != 2){
                AppsflyerSettings.OnTracking(AppsFlyerEventType.Partner_Story_Start, pModel.QuestId);
            }

            SingletonMonoBehaviour<UserDataRepository>.Instance.lastPageType = UserDataRepository.LastPage_Type.Story_Partner;
            SingletonMonoBehaviour<UserDataRepository>.Instance.storyLastId = SingletonMonoBehaviour<UserDataRepository>.Instance.displayingPartnerQuests[index].QuestId;
            SingletonMonoBehaviour<UserDataRepository>.Instance.token = api.Result.Quests.Token;
        }

        // The flag is cleared before the scene load, then background music is stopped.
        isTask = false;
        SceneManager.LoadScene(Scene.Adventure.ToString());
        SingletonMonoBehaviour<CRISoundPlayer>.Instance.BGMStop();

    }

    /// <summary>
    /// Asks for confirmation, then downloads the chapter's sound data from the chapter master's
    /// SoundPath and reports the outcome in a dialog. It reads displayingStoryQuests, so it applies
    /// to the chapter view only.
    /// </summary>
    IEnumerator DownloadTask(int index)
    {
        DialogPresenter confirm = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.Double, new DoubleDialogData() { text = SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("DialogText_SoundDownload_Confirm") });
        yield return confirm.WaitForDecide();
        SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
        if (confirm.decisionType == DecisionType.No)
        {
            yield break;
        }
        _mask.SetActive(true);

        System.Exception ex = null;

        // Keeps the screen awake during the download; the disposable restores the system setting
        // when the using block ends.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        var stream = Disposable.Create(() => Screen.sleepTimeout = SleepTimeout.SystemSetting);
        using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable())
        using (stream)
        {
            var model = SingletonMonoBehaviour<UserDataRepository>.Instance.displayingStoryQuests[index].GetChapterMaster();

            Debug.Log(model.SoundPath);
            // Errors are captured into ex instead of being thrown, so the result dialog always
            // appears: success when ex is null, failure otherwise.
            yield return Observable.FromCoroutine<int>((observer) => SingletonMonoBehaviour<CRISoundPlayer>.Instance.SoundDataLoad(model.SoundPath, observer))
            .StartAsCoroutine(err => ex = err);
        }

        string message = (ex == null) ? SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("DialogText_SoundDownload_Success") : SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("DialogText_SoundDownload_Failed");

        DialogPresenter complete = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.Single, new SingleDialogData() { text = message });
        yield return complete.WaitForDecide();
        SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
        _mask.SetActive(false);
    }

    /// <summary>
    /// Loads the adventure sound list and sets isDownload when the flag for key is false. On an
    /// error it only logs, isDownload stays false, and no download is offered.
    /// </summary>
    IEnumerator SoundCheckTask(string key,int index)
    {
        var isDownload = false;

        yield return Observable.FromCoroutine<SortedDictionary<string, bool>>((observer) => awsS3.S3Loader.LoadCheck (Configs.STRAGE_URI, "Sound/soundlist.json",Application.persistentDataPath,
            awsS3.S3Loader.SOUND_ADVENTURE, observer)).StartAsCoroutine(
            loadedFlag =>
            {
                isDownload = !loadedFlag[key] ;
            },
            err => 
            {
                Debug.LogError("advloadtest : "+err);
        });

        if(isDownload){
            yield return StartCoroutine(DownloadTask(index));
        }
    }

    string IRightNavigationParts.GetTitle()
    {
        return SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("Title_Solo");
    }

    /// <summary>
    /// Any type other than Partner opens the same anchor as Chapter.
    /// </summary>
    void IHelpParts.OnHelp()
    {
        switch (_dataCache.displayType)
        {
            case DisplayType.Chapter:
                Application.OpenURL("http://help.example/webview/help/solo.html#sub01");
                break;

            case DisplayType.Partner:
                Application.OpenURL("http://help.example/webview/help/solo.html#sub02");
                break;

            default:
                Application.OpenURL("http://help.example/webview/help/solo.html#sub01");
                break;
        }

    }

    string ILowerSubTitleParts.GetSubTitle()
    {
        switch (_dataCache.displayType)
        {
            case DisplayType.Chapter:
                // First requires a master entry with the cached Id; a type matching neither case
                // yields an empty subtitle.
                return SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterChapters.First(x => x.Id == _dataCache.chapterId).Name;
            case DisplayType.Partner:
                return SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterPartners.First(x => x.Id == _dataCache.partnerId).Name;
        }
        return string.Empty;
    }

    void IBackButton.OnBack()
    {
        SingletonMonoBehaviour<UIManager>.Instance.HidePage();
    }

    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        // The as-cast leaves _dataCache null if the data is of another type.
        _dataCache = data as SoloStoryListPageData;
    }

    BgEffectParts.ColorCategory IBgEffect.GetBgColor()
    {
        return BgEffectParts.ColorCategory.LightGreen;
    }
}
