/*
 * Persistent singleton that holds the player's session, server data cached after login, and UI
 * state shared between screens. Awake keeps it alive across scene loads. Start fills the API
 * client's build version, device info and device model headers. LoginTask authenticates: it
 * creates an account when no uuid is stored and otherwise fetches the account by uuid, then stores
 * the session header and the auth, costume, currency and common data. SetQuestData keeps at most
 * one of a story quest or a partner quest as playing, and ResetQuestData clears both.
 */
using MessagePack;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

public class UserDataRepository : SingletonMonoBehaviour<UserDataRepository>
{
    // APIから取得したデータのうちprefabを表示しないやつ
    public long timestamp;

    public bool isFriendCall = false;

    public NewsStoryIdList newStoryList;
    public NewsStoryIdList newPartnerStoryList;
    public UserHomeEventModel[] homeEventModel;
    public UserBannerSplashModel[] userBannerSplashModel;

    public bool purchasedStone;

    // ショップページ
    public UserMissionModel[] panelMIssionModel = null;

    // MultiResult用
    public string autoType;

    // 一人用
    // ストーリー一覧ページ
    public SoloStoryListPage.DisplayType soloStoryListPageDisplayType = SoloStoryListPage.DisplayType.Chapter;

    // カード強化ページ
    public UserPartnerModel editingPartner = null;
    public UserCostumeModel editingCostume = null;
    public Sifas.EnumDefine.SoloPartnerPageDisplayType soloPartnerPageDisplayType = Sifas.EnumDefine.SoloPartnerPageDisplayType.Main;

    // エモート
    public EmoteModel[] emoteModel;
    public int[] emoteDeck;

    // レッスン
    public LessonModel[] lessonModel;
    public int lessonId;

    // メイン用
    // マルチホームページ
    public MultiBattleHomeModel multiBattleHomeModel;

    // マルチホームページとフレンド申請ページで使う
    public MultiBattleUserDataModel multiBattleUserDataModel;

    // レートマッチステータス
    
    public MultiBattleRankMatchStatusModel rankMatchStatus;
    public MultiBattleRankMatchPointRewardModel[] rankMatchPointReward;
    public MultiBattleRankMatchRankRewardModel rankMatchRankReward;
    public MultiBattleRankMatchResultModel rankMatchResultModel;

    public MultiStatusModel multiStatusModel;

    public EventHalloweenRankingModel eventHalloweenRankingModel;
    public int eventTurnOfSpeed;
    public int eventPoint;

    // ガチャ
    public GachaTopPage.DisplayType gachaTopPageDisplayType;
    public UserGachaModel displayingGacha;

    // カード一覧画面
    public CardListPage.DisplayType cardListPageDisplayType = CardListPage.DisplayType.NORMAL;

    // ガチャ演出
    public UserGachaResultModel[] displayingGachaResults;

    // 進化
    public EvolutionsCardModel[] displayingEvolutionCards;
    public EvolutionsCardModel[] displayingMaterialCards;
    public EvolutionsCardModel displayingPowerupCard;
    public MasterCardModel[] displayingCards;

    public string editingString;

    // カードソート
    public SortCategory displaySortCategory = SortCategory.Rarity;
    public OrderCategory displayOrderCategory = OrderCategory.Desc;

    public TronResponse displayingNotifications;
    public UserGachaContentModel displayingGachaContent;

    public int isEventPageType;
    /// <summary>
    /// isEventPageType is compared against these constants. Solo is 0, the same as the field's
    /// default.
    /// </summary>
    public static class IsEventPageType { public const int Solo = 0; }


    public enum LastPage_Type : int
    {
        Home,
        Story_Main,
        Story_Partner,
        Lesson,
    };
    /// <summary>
    /// Records which screen was shown last, together with storyLastId and the flags below it.
    /// </summary>
    public LastPage_Type lastPageType;
    public int storyLastId = 0;
    public bool isCleared = false;
    public bool isStoryAppeal = false;
    public int token;


    // キャンペーン用追加情報
    public string eventID;

    public enum TUTORIAL_TYPE
    {
        None,
        Tutorial,
        Lesson,
    };

    // 戦闘結果
    public string battleId = null;
    public string battleEnemyPid;
    public bool mustPlayEndAdv;
    public bool viewAdvMode;
    public bool isBattleResult = false;     // resultの後対戦かどうかのフラグ
    public bool isRankMatchCPU = false;     // CPU戦かどうか.
    public bool isRoomMatchResult = false;
    public bool isFriendMatchResult = false;
    public bool isHomunculusResult = false;     // ホムンクルス関連の結果処理か否か
    public bool isHalloweenResult = false;     // ハロウィン関連の結果処理か否か
    public bool isChristmasResult = false;     // クリスマス関連の結果処理か否か
    /// <summary>
    /// Sets all seven result flags back to false, isRankMatchCPU included.
    /// </summary>
    public void ResetResultData()
    {
        isBattleResult = false;
        isFriendMatchResult = false;
        isRoomMatchResult = false;
        isHomunculusResult = false;
        isChristmasResult = false;
        isHalloweenResult = false;
        isRankMatchCPU = false;
        isRoomMatchResult = false;
        isFriendMatchResult = false;
    }
    public UserStoryBattleResultModel storyBattleResult;
    public LessonResultModel lessonResult;

    /// <summary>
    /// Becomes true only at the end of a LoginTask that gets past every error check.
    /// </summary>
    private bool _isInit = false;    // セッションが初期化されたかどうか

    void Start()
    {
        // UnityのSystemInfoから端末の名前とバージョンを出来る限り拾い、API送信用の文字列に格納しておく
        if (ApplicationSettings.Instance.ConnectServer == ConnectServerType.Debug)
        {
            // The Debug server receives a fixed build version string, while every other server
            // receives the app's own version.
            ObservableClient.headers["X-Build-Version"] = "1.0.001";
        }
        else
        {
            ObservableClient.headers["X-Build-Version"] = Application.version;  // ビルドは必ずバージョンを変更
        }

        ObservableClient.headers["X-Device-Info"] = "2";
        string deviceString = string.Empty;

        // Joins the device model and the operating system with a space, and the result is sent as
        // the device model header.
        deviceString = string.Format("{0} {1}", SystemInfo.deviceModel, SystemInfo.operatingSystem);
        ObservableClient.headers["X-Device-Model"] = deviceString;

        // ここで一応デバッグログにおいておく
        Debug.Log(deviceString);
    }

    protected override void Awake()
    {
        base.Awake();

        // Runs after base.Awake, so the singleton object survives scene changes.
        DontDestroyOnLoad(gameObject);
    }

    public UserAuthModel auth = new UserAuthModel();
    public UserCommonModel common = new UserCommonModel();
    /// <summary>
    /// The arrays start empty rather than null, so screens can iterate them before login fills
    /// anything.
    /// </summary>
    public UserDeckModel[] decks = new UserDeckModel[0];
    public UserCardModel[] cards = new UserCardModel[0];
    public UserQuestModel[] quests = new UserQuestModel[0];
    public UserPartnerQuestModel[] partnerQuests = new UserPartnerQuestModel[0];
    public UserPresentBoxModel[] presents = new UserPresentBoxModel[0];
    public UserCardSleeveModel[] cardSleeves = new UserCardSleeveModel[0];
    public UserPartnerModel[] partners = new UserPartnerModel[0];
    public UserFriendModel[] friends = new UserFriendModel[0];
    public UserCostumeModel[] costumes = new UserCostumeModel[0];
    public UserItemModel[] items = new UserItemModel[0];
    public UserGachaModel[] gachas = new UserGachaModel[0];
    public UserShopModel[] shops = new UserShopModel[0];
    public UserBannerModel[] banners = new UserBannerModel[0];
    public UserCurrencyModel[] currencies = new UserCurrencyModel[0];
    public UserTitleModel[] titles = new UserTitleModel[0];
    public UserMissionModel[] missions = new UserMissionModel[0];
    public UserDeckModel displayingDeck = new UserDeckModel();
    public UserDeckModel editingDeck = new UserDeckModel();  // デッキ編集の時には、Updateで送るためにdisplayingDeckとは別に独自で所持しておく
    public UserCardModel[] editingCards = new UserCardModel[0];  // カード売却の時にIdだけじゃなくUserCardIdとかの表示に使いたいのでここで保持
    public UserCardModel[] editingRawCards = new UserCardModel[0];  // カード売却の時にIdだけじゃなくUserCardIdとかの表示に使いたいのでここで保持
    public MasterChapterModel[] displayingChapters = new MasterChapterModel[0];
    public UserQuestModel[] displayingStoryQuests = new UserQuestModel[0];
    /// <summary>
    /// The setter is private, so only SetQuestData and ResetQuestData change which quest is
    /// playing.
    /// </summary>
    public UserQuestModel playingQuest
    {
        get; private set;
    }
    public UserPartnerQuestModel[] displayingPartnerQuests = new UserPartnerQuestModel[0];
    public UserPartnerQuestModel playingPartnerQuest
    {
        get;
        private set;
    }
    public UserFriendModel[] displayingFriends = new UserFriendModel[0];

    public List<RewardListModel> rankingRewardList = new List<RewardListModel>();  // 今月のキャパイベントの表示用
    public List<RewardListModel> titleRewardList = new List<RewardListModel>();
    public List<RewardListModel> totalRewardList = new List<RewardListModel>();
    public List<RewardListModel> eventChristmasSockRewardModel = new List<RewardListModel>();
    public UserTitleModel[] displayingTitles = new UserTitleModel[0];
    public UserMissionModel[] displayingMissions = new UserMissionModel[0];
    public UniRx.Tuple<int, int> editingTitleIds;
    public UserPresentBoxModel[] displayingPresents = new UserPresentBoxModel[0];
    public MasterUserLevelModel[] displayingLevels = new MasterUserLevelModel[0];  // キャパオーバー表示用

    // カードソート
    /// <summary>(Category, (Filter, Apply))</summary>
    public Dictionary<FilterCategory, Dictionary<int, bool>> displayFilter = new Dictionary<FilterCategory, Dictionary<int, bool>>();

    public string AdvPlayingBgm = string.Empty;

    public string playingEventAdv = string.Empty;

    public string tutorialKey = string.Empty;

    /// <summary>
    /// The UTC epoch that GetDateTime counts seconds from.
    /// </summary>
    private DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);

    public IEnumerator LoginTask(Action<Exception> errCallback = null)
    {
        // The same embed query is added on both paths so the response includes the commons,
        // partner costumes and currencies read below.
        string embedUri = "?embed=commons,partnercostumes,currencies";
        // An empty stored uuid means there is no account yet. That case posts a new auth, and the
        // returned uuid is saved only when the request succeeds.
        string uuid = PlayerPrefs.GetString("prefix_playerprefs_uuid", string.Empty);
        ObservableYieldInstruction<AuthResponse> api;
        if (string.IsNullOrEmpty(uuid))
        {
            Dictionary<string, string> data = new Dictionary<string, string>();

            data.Add("device_info", "2");
            api = ObservableClient.Post<AuthResponse>("auth" + embedUri, data);

            yield return api;

            // With a callback, the error is wrapped in ReturnTitleException and the coroutine
            // ends. Without one, execution continues to DialogHandler.
            if (api.HasError)
            {
                if (errCallback != null)
                {
                    errCallback(new ObservableClient.ReturnTitleException(api.Error.Message));
                    yield break;
                }
            }

            if (!api.HasError)
            {
                PlayerPrefs.SetString("prefix_playerprefs_uuid", api.Result.Auth.Uuid);
            }
        }
        else
        {
            api = ObservableClient.Get<AuthResponse>("auth/" + uuid + embedUri);

            yield return api;
        }

        // This check also covers the GET path, which has no check of its own before this point.
        if (api.HasError)
        {
            if (errCallback != null)
            {
                errCallback(new ObservableClient.ReturnTitleException(api.Error.Message));
                yield break;
            }
        }

        // After DialogHandler yields, an error that is still present stops the login before any
        // state is written.
        yield return ObservableClient.DialogHandler(api);

        if (api.HasError)
        {
            yield break;
        }

        // An empty session id leaves the previous X-Session-Id header in place.
        if (!string.IsNullOrEmpty(api.Result.Auth.SessionId))
        {
            ObservableClient.headers["X-Session-Id"] = api.Result.Auth.SessionId;
        }

        this.auth = api.Result.Auth;
        // Costumes are stored sorted in ascending CostumeId order.
        this.costumes = api.Result.PartnerCostumes.OrderBy(x => x.CostumeId).ToArray();
        this.currencies = api.Result.Currencies;
        this.common = api.Result.Commons;
        this.common.Tutorial = api.Result.Commons.Tutorial;
        // The timestamp is taken only while it is still 0, so later logins keep the first value.
        if (this.timestamp == 0)
        {
            this.timestamp = api.Result.Timestamp;
        }

        PlayerPrefs.SetString("prefix_playerprefs_playerid", this.common.PlayerId);
        _isInit = true;
    }

    /// <summary>
    /// Questの実行セットを行う
    /// </summary>
    /// <param name="qModel"></param>
    /// <typeparam name="QModel"></typeparam>
    public void SetQuestData<QModel>(QModel qModel)
    {
        // The type is checked at run time. Each branch clears the other field, and a model of any
        // other type changes nothing.
        if (qModel is UserQuestModel)
        {
            playingQuest = qModel as UserQuestModel;
            playingPartnerQuest = null;
        }
        if (qModel is UserPartnerQuestModel)
        {
            playingQuest = null;
            playingPartnerQuest = qModel as UserPartnerQuestModel;
        }
    }

    /// <summary>
    /// Questの実行をリセットしてNullにする
    /// </summary>
    public void ResetQuestData()
    {
        playingQuest = null;
        playingPartnerQuest = null;

        // Clearing a quest also clears the ADV background music name.
        AdvPlayingBgm = string.Empty;
    }

    /// <summary>
    /// 現在Questを実行しているかを判定する
    /// </summary>
    /// <returns></returns>
    public bool IsPlayingQuest()
    {
        return playingQuest != null || playingPartnerQuest != null;
    }

    /// <summary>
    /// The id is written only in the Lesson case, so the caller's value stays unchanged otherwise.
    /// For example, "lesson_12" sets id to 12 and returns Lesson, "tutorial_x" returns Tutorial,
    /// and any unknown prefix returns None. int.Parse throws if the text after "lesson_" is not a
    /// number.
    /// </summary>
    public TUTORIAL_TYPE GetCurrentTutorialType(ref int id)
    {
        if (string.IsNullOrEmpty(this.tutorialKey))
        {
            return TUTORIAL_TYPE.None;
        }
        else if (this.tutorialKey.StartsWith("tutorial_"))
        {
            return TUTORIAL_TYPE.Tutorial;
        }
        else if (this.tutorialKey.StartsWith("lesson_"))
        {
            id = int.Parse(this.tutorialKey.Replace("lesson_", string.Empty));
            return TUTORIAL_TYPE.Lesson;
        }
        else
        {
            return TUTORIAL_TYPE.None;
        }
    }

    /// <summary>
    /// Adds the seconds to the UTC epoch and then converts to the device's local time. For example,
    /// 86400 gives one day after the epoch, shifted by the local offset.
    /// </summary>
    public DateTime GetDateTime(long unixTime)
    {
        var dt = UNIX_EPOCH;
        return dt.AddSeconds(unixTime).ToLocalTime();
    }
}
