/*
 * Decides where the player goes on entering home. OnPreShow acts only after a main or partner
 * story. It reloads home data and commons and compares new solo and partner story ids with lists
 * saved in PlayerPrefs. It also sets the friend call flag and reloads the story list that was
 * left. OnShowStart then branches on common.Tutorial: below 4 it starts the first main quest and
 * loads the Adventure scene, from 4 up to 5 it asks to confirm a download, and from 5 up to 10 it
 * opens the tutorial window. At 10 or more it returns to the page recorded in lastPageType and
 * then resets that to Home.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Linq;
using Assets;

#pragma warning disable 0618

public class HomeInitPage : PagePresenter
{
    /// <summary>
    /// Home data from the latest OnPreShow request; it is set only when returning from a story.
    /// </summary>
    UserHomeModel homeModel;

    public override IEnumerator OnPreShow()
    {
        var lastType = SingletonMonoBehaviour<UserDataRepository>.Instance.lastPageType;
        // For any other last page OnPreShow makes no request and leaves the repository as it is.
        if (lastType == UserDataRepository.LastPage_Type.Story_Main || lastType == UserDataRepository.LastPage_Type.Story_Partner)
        {
            var homeApi = ObservableClient.Get<HomeResponse>("home?embed=commons", true);
            yield return homeApi;

            homeModel = homeApi.Result.home;
            SingletonMonoBehaviour<UserDataRepository>.Instance.common = homeApi.Result.Commons;

            // The saved solo list is JSON from PlayerPrefs under LastSoloStories; a null parse
            // result starts isSolo as true.
            var soloList = JsonUtility.FromJson<NewsStoryIdList>(PlayerPrefs.GetString("LastSoloStories"));

            var isSolo = soloList == null;

            // isSolo becomes true when any current SoloNewStories id is missing from the saved
            // list; saved [1,2] against current [1,3] differs on 3. Only then is newStoryList
            // replaced.
            if (!isSolo)
            {
                foreach (var id in homeModel.SoloNewStories)
                {
                    if (!soloList.IdList.Contains(id))
                    {
                        isSolo = true;
                        break;
                    }
                }
            }

            if (isSolo)
            {
                SingletonMonoBehaviour<UserDataRepository>.Instance.newStoryList = new NewsStoryIdList()
                {
                    IdList = homeModel.SoloNewStories
                };
            }

            // Same comparison for partner stories against LastPartnerStories; when nothing new is
            // found, newPartnerStoryList keeps its previous value.
            var partnerList = JsonUtility.FromJson<NewsStoryIdList>(PlayerPrefs.GetString("LastPartnerStories"));

            var isPartner = partnerList == null;

            if (!isPartner)
            {
                foreach (var id in homeModel.PartnerNewStories)
                {
                    if (!partnerList.IdList.Contains(id))
                    {
                        isPartner = true;
                        break;
                    }
                }
            }

            if (isPartner)
            {
                SingletonMonoBehaviour<UserDataRepository>.Instance.newPartnerStoryList = new NewsStoryIdList()
                {
                    IdList = homeModel.PartnerNewStories
                };
            }

            // Any FriendCall value of 1 or more sets isFriendCall.
            SingletonMonoBehaviour<UserDataRepository>.Instance.isFriendCall = (homeModel.FriendCall >= 1) ? true : false;


            // The second request matches the story that was left, so the list page OnShowStart
            // opens has fresh quests or partner quests.
            switch (SingletonMonoBehaviour<UserDataRepository>.Instance.lastPageType)
            {
                case UserDataRepository.LastPage_Type.Story_Main:
                    var mainStoryApi = ObservableClient.Get<QuestResponse>("story/main", false);
                    yield return mainStoryApi;

                    SingletonMonoBehaviour<UserDataRepository>.Instance.quests = mainStoryApi.Result.Quests;
                    // SetChapterId runs on each quest right after loading, because the chapter
                    // lookup in OnShowStart reads ChapterId.
                    SingletonMonoBehaviour<UserDataRepository>.Instance.quests.ToList().ForEach(x => x.SetChapterId());

                    break;

                case UserDataRepository.LastPage_Type.Story_Partner:
                    var partnerStoryApi = ObservableClient.Get<PartnerQuestResponse>("story/partner?embed=partners", false);
                    yield return partnerStoryApi;
                    SingletonMonoBehaviour<UserDataRepository>.Instance.partnerQuests = partnerStoryApi.Result.PartnerQuests;

                    SingletonMonoBehaviour<UserDataRepository>.Instance.partners = partnerStoryApi.Result.Partners;
                    break;

                default:
                    // 何も拾っていない
                    break;
            }
        }
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();

        // The ranges are checked in order, each starting where the one before ends, so every
        // Tutorial value falls into exactly one branch.
        if (SingletonMonoBehaviour<UserDataRepository>.Instance.common.Tutorial < 4)
        {
            StartCoroutine(LoadScene());
        }
        else if (SingletonMonoBehaviour<UserDataRepository>.Instance.common.Tutorial >= 4 && SingletonMonoBehaviour<UserDataRepository>.Instance.common.Tutorial < 5)
        {
            StartCoroutine(ShowConfirm());
        }
        else if (SingletonMonoBehaviour<UserDataRepository>.Instance.common.Tutorial >= 5 && SingletonMonoBehaviour<UserDataRepository>.Instance.common.Tutorial < 10)
        {
            SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.TutorialWindow, false, new TutorialWindowPageData { key = "tutorial_002" });
        }
        else
        {
            switch (SingletonMonoBehaviour<UserDataRepository>.Instance.lastPageType)
            {
                case UserDataRepository.LastPage_Type.Story_Main:
                    // ソロストーリーから戻ってきた
                    // 保存した章を開く
                    var chapterId = SingletonMonoBehaviour<UserDataRepository>.Instance.quests.FirstOrDefault(x => x.QuestId == SingletonMonoBehaviour<UserDataRepository>.Instance.storyLastId).ChapterId;
                    var lastQuestId = SingletonMonoBehaviour<UserDataRepository>.Instance.quests.LastOrDefault(x => x.ChapterId == chapterId).QuestId;

                    // 記録したクエストがクリア済み
                    if (!SingletonMonoBehaviour<UserDataRepository>.Instance.isCleared)
                    {
                        // If that last quest has State 2, the chapter becomes the ChapterId of the
                        // first quest in list order with a higher chapter. With no such quest, it
                        // comes from the first quest whose chapter is at least the current one.
                        // When isCleared is true, the saved chapter is used unchanged.
                        if (SingletonMonoBehaviour<UserDataRepository>.Instance.quests.FirstOrDefault(x => x.QuestId == lastQuestId).State == 2)
                        {
                            // 章長クエストがクリア済みだった場合
                            if (SingletonMonoBehaviour<UserDataRepository>.Instance.quests.Any(x => x.ChapterId > chapterId))
                            {
                                chapterId = SingletonMonoBehaviour<UserDataRepository>.Instance.quests.FirstOrDefault(x => x.ChapterId > chapterId).ChapterId;
                            }
                            // どの章も未クリアの場合
                            else
                            {
                                chapterId = SingletonMonoBehaviour<UserDataRepository>.Instance.quests.FirstOrDefault(x => x.ChapterId >= chapterId).ChapterId;
                            }
                        }
                    }

                    SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.SoloStoryList, false, new SoloStoryListPageData { displayType = SoloStoryListPage.DisplayType.Chapter, chapterId = chapterId });
                    break;

                case UserDataRepository.LastPage_Type.Story_Partner:

                    // パートナーを記録
                    var partnerId = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterPartnerQuests.FirstOrDefault(x => x.Id == SingletonMonoBehaviour<UserDataRepository>.Instance.storyLastId).PartnerId;

                    SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.SoloStoryList, false, new SoloStoryListPageData { displayType = SoloStoryListPage.DisplayType.Partner, partnerId = partnerId });
                    break;

                case UserDataRepository.LastPage_Type.Lesson:
                    SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.SoloLesson);
                    break;

                case UserDataRepository.LastPage_Type.Home:
                default:
                    SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.Home); 
                    break;
            }

            // Reset after navigating, so the next visit goes to Home and OnPreShow skips the story
            // reload; this happens only at Tutorial 10 or more.
            SingletonMonoBehaviour<UserDataRepository>.Instance.lastPageType = UserDataRepository.LastPage_Type.Home;

        }
    }

    IEnumerator LoadScene()
    {
        // The tutorial key is set before any request, so it is in place even when a request fails
        // and the coroutine stops.
        SingletonMonoBehaviour<UserDataRepository>.Instance.tutorialKey = "tutorial_001";

        var mainStoryApi = ObservableClient.Get<QuestResponse>("story/main", false);
        yield return mainStoryApi;
        // DialogHandler runs after each request, and the coroutine stops on an error, so the
        // Adventure scene loads only when both calls succeed.
        yield return ObservableClient.DialogHandler<QuestResponse>(mainStoryApi);
        if (mainStoryApi.HasError)
        {
            yield break;
        }

        // データリポジトリに保存
        SingletonMonoBehaviour<UserDataRepository>.Instance.quests = mainStoryApi.Result.Quests;

        // The tutorial always starts the quest with QuestId 1; SetQuestData stores it before the
        // start request uses its id.
        var quest = SingletonMonoBehaviour<UserDataRepository>.Instance.quests.FirstOrDefault(x => x.QuestId == 1);
        SingletonMonoBehaviour<UserDataRepository>.Instance.SetQuestData(quest);

        // ストーリー開始
        var storyApi = ObservableClient.Get<QuestStartResponse>(string.Format("story/start/main/{0}", quest.QuestId), false);
        yield return storyApi;
        yield return ObservableClient.DialogHandler<QuestStartResponse>(storyApi);
        if (storyApi.HasError)
        {
            yield break;
        }

        // The token from the start response is kept in UserDataRepository.
        SingletonMonoBehaviour<UserDataRepository>.Instance.token = storyApi.Result.Quests.Token;
        // mustPlayEndAdv is cleared unless Tutorial is exactly 3; at 3 it keeps its current value.
        if (SingletonMonoBehaviour<UserDataRepository>.Instance.common.Tutorial != 3)
        {
            SingletonMonoBehaviour<UserDataRepository>.Instance.mustPlayEndAdv = false;
        }

        // シーンを遷移する
        SceneManager.LoadScene(Scene.Adventure.ToString());
        // A single-scene LoadScene finishes in the next frame, so this call still runs here.
        SingletonMonoBehaviour<CRISoundPlayer>.Instance.BGMStop();
    }

    private IEnumerator ShowConfirm()
    {
        base.OnShowStart();

        // The localized text is formatted with the fixed argument 830 in its first slot.
        string text = string.Format(SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("DialogText_DataDownload"), new object[]
              {
                "830"
            });
        DialogPresenter dialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.Confirm, new ConfirmDialogData
        {
            text = text,
        });
        // The coroutine waits for a choice, and the dialog is hidden whatever was chosen.
        yield return dialog.WaitForDecide();

        SingletonMonoBehaviour<UIManager>.Instance.HideDialog();

        // Choosing No returns to the Title scene; any other decision opens HomeLoading.
        if (dialog.decisionType == DecisionType.No)
        {
            SceneManager.LoadScene(Scene.Title.ToString());

            yield break;
        }

        SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.HomeLoading);
    }
}
