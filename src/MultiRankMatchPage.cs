/*
 * Runs the ranked multiplayer lobby page. It wires the page buttons, loads event banners and rate
 * data when the page is shown, and turns a press of Start into either an event lottery or a rank
 * match. A Start press goes through LotteryApi, which uses isTask as a re-entry lock and picks a
 * route from battleType and the event currently running. An event lottery that hits plays a cut-in
 * and opens an event battle dialog; a miss, or no event, falls through to Matching. Matching asks
 * the server once for an AI id, caches it in aiId and rankMatchMode, then either starts online
 * matching with StartBattleCallback as its result handler or starts an AI battle directly. Each
 * battle path writes result flags, an event id and a PlayerPrefs result key into shared state
 * before loading the Battle scene.
 */
using System;
using System.Collections;
using System.Linq;
using Battle;
using Battle.Network;
using DG.Tweening;
using UniRx;
using Unity.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityUtils;

/// <summary>
/// Implements the page interfaces through which the surrounding UI asks for the title, subtitle,
/// help action, back action and background colour; GetTitle, GetSubTitle, OnHelp, OnBack and
/// GetBgColor below are those answers.
/// </summary>
public class MultiRankMatchPage : PagePresenter, IRightNavigationParts, IHelpParts, ILowerSubTitleParts, IBackButton,
    IBgEffect
{
    [SerializeField] private Button _changePartner = default;
    [SerializeField] private Button _changeDeck = default;
    [SerializeField] private Button _rewardList = default;
    [SerializeField] private Button _start = default;
    [SerializeField] private Button _bannerBtn = default;
    [SerializeField] private Image _banner = default;
    [SerializeField] private Image _cutIn = default;
    [SerializeField] private Text _lotText = default;
    /// <summary>
    /// Filled with the rank-match profile variant each time the page starts showing.
    /// </summary>
    [SerializeField] private ReuseProfile _profile;
    /// <summary>
    /// Switched to an index from 0 to 4 by DisplayRate according to the current rate band.
    /// </summary>
    [SerializeField] private UI_SpriteSwitch _rabbitIcons = default;
    /// <summary>
    /// Visible only while IsHomunculusEvent is true, as set in OnShowStart.
    /// </summary>
    [SerializeField] private GameObject _eventObject = default;
    /// <summary>
    /// Parent of the Image children that SetSpriteNumber fills with one digit sprite per child, in
    /// child order.
    /// </summary>
    [SerializeField] private GameObject _rank;
    /// <summary>
    /// Looked up by SetSpriteNumber with a digit 0–9, and with 10 for the sprite placed on the last
    /// child.
    /// </summary>
    [SerializeField] private FixedSpriteDictionary _rankNumberlist;

    /// <summary>
    /// This group is only activated in Start when Configs.IsDevelop is true.
    /// </summary>
    [Header("Debug用")][SerializeField] private GameObject _debugObject = default;
    [SerializeField] private Button _debugBtnCPU = default;
    [SerializeField] private Button _debugBtnEvent = default;
    [SerializeField] private Text _debugLot = default;


    /// <summary>
    /// Assigned just before online matching starts, so that StartBattleCallback can pass the
    /// opponent data to it on success.
    /// </summary>
    private MultiMatchingDialog _matchingDialog;
    /// <summary>
    /// Taken from the server lottery in Matching. A value of 0 sends Matching down the online
    /// matching path; any other value is used as the AI battle id.
    /// </summary>
    private int aiId;
    /// <summary>
    /// None until the first successful lottery in Matching. It is assigned only here and in
    /// Matching, so after that first result every later Matching call skips the request and reuses
    /// the cached aiId.
    /// </summary>
    private RankMatchMode rankMatchMode = RankMatchMode.None;
    /// <summary>
    /// Re-entry lock for the Start flow. LotteryApi sets it, and the error, decline and
    /// battle-start paths clear it so Start can run again.
    /// </summary>
    private bool isTask = false;
    /// <summary>
    /// Pending flow. RankMatch makes the next Start skip the event lottery. Homunculus or Christmas
    /// makes ShowDialog or ShowDialog_Christmas open the event dialog. None makes the next Start
    /// run a fresh lottery.
    /// </summary>
    private BattleType battleType = BattleType.None;
    private EventChristmasLotteryModel _christmasLotteryModel;
    private EventHomunculusLotteryModel _homunculusLotteryModel;
    /// <summary>
    /// Filled from both the homunculus and the Christmas rate endpoints, which are parsed as the
    /// same response type. DisplayRate and DebugLotText read it.
    /// </summary>
    private EventHomunculusRateResponse _rateModel;

    /// <summary>
    /// Matching maps aiId 0 to CPU and any other aiId to PVP, and the PVP and CPU cases only skip
    /// the lottery request.
    /// </summary>
    private enum RankMatchMode
    {
        PVP,
        CPU,
        None
    }

    private enum BattleType
    {
        RankMatch,
        Homunculus,
        Christmas,
        None
    }

    /// <summary>
    /// Each subscription is tied to this GameObject with AddTo, so the click handlers are disposed
    /// together with it.
    /// </summary>
    private void Start()
    {
        _changePartner.OnClickAsObservable()
            .Subscribe(_ =>
            { UIManager.Instance.ShowPage(Page.SoloPartner, true); })
            .AddTo(gameObject);
        _changeDeck.OnClickAsObservable()
            .Subscribe(_ =>
            {
                UIManager.Instance.ShowPage(Page.DeckTop, true);
            })
            .AddTo(gameObject);
        _rewardList.OnClickAsObservable()
            .Subscribe(_ =>
            {
                // The reward list page always gets the id and banner image of the EventType 1
                // schedule entry, whatever event is currently running.
                var eventId = UserDataRepository.Instance.multiBattleHomeModel.Schedule
                    .FirstOrDefault(x => x.EventType == 1).EventId;
                var path = UserDataRepository.Instance.multiBattleHomeModel.Schedule
                    .FirstOrDefault(x => x.EventType == 1).ImagePath;
                UIManager.Instance.ShowPage(Page.MultiReward, true,
                    data: new MultiRewardPageData()
                    {
                        eventId = eventId, 
                        displayType = MultiRewardPage.DisplayType.RankMatch,
                        bannerPath = path,
                    });
            })
            .AddTo(gameObject);
        _start.OnClickAsObservable()
            .Subscribe(_ =>
            {
                StartButtonOnClick();
            })
            .AddTo(gameObject);
        
        _bannerBtn.OnClickAsObservable()
            .Subscribe(_ =>
            {
                // The event checks run in order: homunculus, Halloween, Christmas; the first true
                // one wins. Each opens the status page for the schedule entry with EventType 5, 6
                // or 7 respectively.
                if (UserDataRepository.Instance.multiBattleHomeModel.IsHomunculusEvent())
                {
                    var eventId = UserDataRepository.Instance.multiBattleHomeModel.Schedule
                        .FirstOrDefault(x => x.EventType == 5).EventId;
                    UIManager.Instance.ShowPage(Page.MultiEventStatus, true,
                        data: new MultiEventStatusPageData()
                        {
                            eventId = eventId,
                            eventType = 5
                        });
                }
                else if (UserDataRepository.Instance.multiBattleHomeModel.IsHalloweenEvent())
                {
                    var eventId = UserDataRepository.Instance.multiBattleHomeModel.Schedule
                        .FirstOrDefault(x => x.EventType == 6).EventId;
                    UIManager.Instance.ShowPage(Page.MultiEventStatus, true,
                        data: new MultiEventStatusPageData()
                        {
                            eventId = eventId,
                            eventType = 6
                        });
                }
                else if (UserDataRepository.Instance.multiBattleHomeModel.IsChristmasEvent())
                {
                    var eventId = UserDataRepository.Instance.multiBattleHomeModel.Schedule
                        .FirstOrDefault(x => x.EventType == 7).EventId;
                    UIManager.Instance.ShowPage(Page.MultiEventStatus, true,
                        data: new MultiEventStatusPageData()
                        {
                            eventId = eventId,
                            eventType = 7
                        });
                }
                else
                {
                    // With none of those events running, the banner opens an external reward page
                    // in the device browser, with the EventType 1 event id used as the page name.
                    var eventId = UserDataRepository.Instance.multiBattleHomeModel.Schedule
                        .FirstOrDefault(x => x.EventType == 1).EventId;
                    Application.OpenURL(string.Format("http://game-site.example/webview/event_reward/{0}.html", eventId));
                }

            })
            .AddTo(gameObject);

        // Debug controls exist only in development builds.
        if (Configs.IsDevelop)
        {
            _debugObject.SetActive(true);

            // Starts an AI battle straight away, bypassing the lottery and the isTask lock.
            _debugBtnCPU.OnClickAsObservable()
                .Subscribe(_ =>
                {
                   
                    StartCoroutine(DebugCPUBattle());
                })
                .AddTo(gameObject);
            _debugBtnEvent.OnClickAsObservable()
                .Subscribe(_ =>
                {
                   
                    if (UserDataRepository.Instance.multiBattleHomeModel.IsHomunculusEvent())
                    {
                        StartCoroutine(DebugEventBattle());
                    }
                    else if(UserDataRepository.Instance.multiBattleHomeModel.IsChristmasEvent())
                    {
                        StartCoroutine(DebugEventBattle_Christmas());
                    }
                })
                .AddTo(gameObject);
            _debugBtnEvent.gameObject.SetActive(UserDataRepository.Instance.multiBattleHomeModel.IsHomunculusEvent() || UserDataRepository.Instance.multiBattleHomeModel.IsChristmasEvent());
            _debugLot.gameObject.SetActive(UserDataRepository.Instance.multiBattleHomeModel.IsHomunculusEvent() || UserDataRepository.Instance.multiBattleHomeModel.IsChristmasEvent());
        }
    }

    /// <summary>
    /// Mirrors the AI branch of Matching, but with a fixed AI id of 101 and no server lottery. It
    /// neither reads nor clears isTask.
    /// </summary>
    private IEnumerator DebugCPUBattle()
    {
        //リザルトデータをリセット
        UserDataRepository.Instance.ResetResultData();
        
        var eventId = UserDataRepository.Instance.multiBattleHomeModel.Schedule
            .FirstOrDefault(x => x.EventType == 1).EventId;
        // The EventType 6 entry is checked before 7, with 1 as the fallback. The "EventType"
        // preference and eventID follow the chosen entry, while the eventId passed to
        // StartAiBattle stays the EventType 1 id.
        if (UserDataRepository.Instance.multiBattleHomeModel.Schedule.Any(x => x.EventType == 6))
        {
            PlayerPrefs.SetInt("EventType", 6);
            UserDataRepository.Instance.eventID = UserDataRepository.Instance.multiBattleHomeModel.Schedule
                .FirstOrDefault(x => x.EventType == 6).EventId.ToString();
            UserDataRepository.Instance.isRankMatchCPU = true;
            UserDataRepository.Instance.isHalloweenResult = true;
        }
        else if(UserDataRepository.Instance.multiBattleHomeModel.Schedule.Any(x => x.EventType == 7))
        {
            PlayerPrefs.SetInt("EventType", 7);
            UserDataRepository.Instance.eventID = UserDataRepository.Instance.multiBattleHomeModel.Schedule
                .FirstOrDefault(x => x.EventType == 7).EventId.ToString();
            UserDataRepository.Instance.isRankMatchCPU = true;
            UserDataRepository.Instance.isChristmasResult = true;
        }
        else
        {
            PlayerPrefs.SetInt("EventType", 1);
            UserDataRepository.Instance.eventID = UserDataRepository.Instance.multiBattleHomeModel.Schedule
                .FirstOrDefault(x => x.EventType == 1).EventId.ToString();
            UserDataRepository.Instance.isBattleResult = true;
            UserDataRepository.Instance.isRankMatchCPU = true;
        }
        
        // The guard and loading disposables stay active until StartAiBattle's yield completes and
        // the coroutine leaves this block.
        using (GetGuardDisposable())
        using (LoadingManager.Instance.GetLoadingDisposable())
        {
            yield return BattleStarter.Instance.StartAiBattle(101, () =>
            {
                // Stores eventID and battleId joined by a slash; for example eventID "12" and
                // battleId 345 give "12/345".
                PlayerPrefs.SetString("prefix_playerprefs_battle_result", UserDataRepository.Instance.eventID + "/" + UserDataRepository.Instance.battleId);
                SceneManager.LoadScene(Scene.Battle.ToString());
            },type: global::BattleType.CPU, eventId: eventId.ToString());
        }
    }

    private void StartButtonOnClick()
    {
        // Runs as a coroutine because the lottery and matching steps wait on network calls.
        StartCoroutine(LotteryApi());
    }

    private IEnumerator LotteryApi()
    {
        // A second tap while a lottery, cut-in, dialog or matching step is still in flight exits
        // here without doing anything.
        if (isTask)
        {
            yield break;
        }

        isTask = true;
        // RankMatch means an earlier lottery already missed, so matching starts again without a
        // new event lottery. Matching is started rather than yielded, so this coroutine ends at
        // once while isTask stays set until Matching clears it.
        if (battleType == BattleType.RankMatch)
        {
            StartCoroutine(Matching());
        }
        else if (UserDataRepository.Instance.multiBattleHomeModel.IsHomunculusEvent())
        {
            yield return LotteryHomunculus();
        }
        else if (UserDataRepository.Instance.multiBattleHomeModel.IsChristmasEvent())
        {
            yield return LotteryChristmas();
        }
        else
        {
            // With no event running, battleType is marked RankMatch so later taps take the first
            // branch directly.
            battleType = BattleType.RankMatch;
            StartCoroutine(Matching());
        }
    }

    private IEnumerator Matching()
    {
        // The EventType 1 id is used for the lottery URL and for StartAiBattle whichever event is
        // active.
        var eventId = UserDataRepository.Instance.multiBattleHomeModel.Schedule
            .FirstOrDefault(x => x.EventType == 1).EventId;
        // Only the None case sends the lottery request; the PVP and CPU cases reuse the aiId
        // stored by the first call.
        switch (rankMatchMode)
        {
            case RankMatchMode.None:
                var rankMatchLotApi =
                    ObservableClient.Get<MultiRankMatchLotteryResponse>(
                        string.Format("multibattle/lottely/{0}", eventId), true);
                yield return rankMatchLotApi;
                // On error, isTask is cleared and rankMatchMode stays None, so the next tap
                // retries the request.
                if (rankMatchLotApi.HasError)
                {
                    isTask = false;
                    yield break;
                }

                aiId = rankMatchLotApi.Result.Lottery.AiId;
                // For example, aiId 0 stores CPU and then takes the online matching branch below,
                // while aiId 7 stores PVP and starts an AI battle with id 7.
                rankMatchMode = aiId == 0 ? RankMatchMode.CPU : RankMatchMode.PVP;
                break;
            case RankMatchMode.PVP:
                break;
            case RankMatchMode.CPU:
                break;
        }

        //リザルトデータをリセット
        UserDataRepository.Instance.ResetResultData();

        // Online matching branch. The event chosen below decides the "EventType" preference,
        // eventID and result flag, but isRankMatchCPU is not set here.
        if (aiId == 0)
        {
            if (UserDataRepository.Instance.multiBattleHomeModel.Schedule.Any(x => x.EventType == 6))
            {
                PlayerPrefs.SetInt("EventType", 6);
                UserDataRepository.Instance.eventID = UserDataRepository.Instance.multiBattleHomeModel.Schedule
                    .FirstOrDefault(x => x.EventType == 6).EventId.ToString();
                UserDataRepository.Instance.isHalloweenResult = true;
            }
            else if (UserDataRepository.Instance.multiBattleHomeModel.Schedule.Any(x => x.EventType == 7))
            {
                PlayerPrefs.SetInt("EventType", 7);
                UserDataRepository.Instance.eventID = UserDataRepository.Instance.multiBattleHomeModel.Schedule
                    .FirstOrDefault(x => x.EventType == 7).EventId.ToString();
                UserDataRepository.Instance.isChristmasResult = true;
            }
            else
            {
                PlayerPrefs.SetInt("EventType", 1);
                UserDataRepository.Instance.eventID = UserDataRepository.Instance.multiBattleHomeModel.Schedule
                    .FirstOrDefault(x => x.EventType == 1).EventId.ToString();
                UserDataRepository.Instance.isBattleResult = true;
            }
            // The lock is released before matching waits, so it does not stay set after a timeout
            // or no-room result.
            isTask = false;
            _matchingDialog =
                UIManager.Instance.ShowDialog(Dialog.MultiMatching) as MultiMatchingDialog;
            // The matching type is set on the dialog before matching starts, and the dialog is
            // kept in _matchingDialog for the success case of StartBattleCallback.
            _matchingDialog._matchingType = MultiMatchingDialog.MatchingType.RankMatch;
            // The matching outcome comes back through StartBattleCallback, which handles retry,
            // failure dialogs and the ready signal.
            yield return BattleStarter.Instance.StartRankMatchBattleMatching(StartBattleCallback);
            Debug.Log("Start battle rankmatch");
        }
        else
        {
            // AI battle branch. The event choice is the same as above, and isRankMatchCPU is set
            // in all three cases.
            if (UserDataRepository.Instance.multiBattleHomeModel.Schedule.Any(x => x.EventType == 6))
            {
                PlayerPrefs.SetInt("EventType", 6);
                UserDataRepository.Instance.eventID = UserDataRepository.Instance.multiBattleHomeModel.Schedule
                    .FirstOrDefault(x => x.EventType == 6).EventId.ToString();
                UserDataRepository.Instance.isRankMatchCPU = true;
                UserDataRepository.Instance.isHalloweenResult = true;
            }
            else if (UserDataRepository.Instance.multiBattleHomeModel.Schedule.Any(x => x.EventType == 7))
            {
                PlayerPrefs.SetInt("EventType", 7);
                UserDataRepository.Instance.eventID = UserDataRepository.Instance.multiBattleHomeModel.Schedule
                    .FirstOrDefault(x => x.EventType == 7).EventId.ToString();
                UserDataRepository.Instance.isRankMatchCPU = true;
                UserDataRepository.Instance.isChristmasResult = true;
            }
            else
            {
                PlayerPrefs.SetInt("EventType", 1);
                UserDataRepository.Instance.eventID = UserDataRepository.Instance.multiBattleHomeModel.Schedule
                    .FirstOrDefault(x => x.EventType == 1).EventId.ToString();
                UserDataRepository.Instance.isBattleResult = true;
                UserDataRepository.Instance.isRankMatchCPU = true;
            }

            using (GetGuardDisposable())
            using (LoadingManager.Instance.GetLoadingDisposable())
            {
                // The callback runs once the AI battle is ready. It clears isTask, writes the
                // eventID/battleId result key and loads the Battle scene.
                yield return BattleStarter.Instance.StartAiBattle(aiId, () =>
                {
                    Debug.Log("Start battle rankmatch cpu");
                    isTask = false;
                    PlayerPrefs.SetString("prefix_playerprefs_battle_result", UserDataRepository.Instance.eventID + "/" + UserDataRepository.Instance.battleId);
                    SceneManager.LoadScene(Scene.Battle.ToString());
                },type: global::BattleType.CPU, eventId: eventId.ToString());
            }
        }
    }

    /// <summary>
    /// Handles the matching result. A Success result falls through to the shared 2-second wait and
    /// the ready signal; the other results return early.
    /// </summary>
    private IEnumerator StartBattleCallback(BattleStarter.ResultMatching resultMatching, int partnerId, int leaderCardId, string costumePath)
    {
        // No room: the matching dialog is hidden, the missing-room dialog is shown and waited on,
        // and there is no retry.
        if (resultMatching == BattleStarter.ResultMatching.NoRoom)
        {
            UIManager.Instance.HideDialog();
            var dialog = UIManager.Instance.ShowDialog(Dialog.MultiMissingRoom);
            yield return dialog.WaitForDecide();
            yield break;
        }
        else if (resultMatching == BattleStarter.ResultMatching.TimeOut)
        {
            // Time out: the matching dialog is hidden and the timeout dialog asks whether to
            // retry.
            UIManager.Instance.HideDialog();

            var dialog = UIManager.Instance.ShowDialog(Dialog.MultiTimeout);
            yield return dialog.WaitForDecide();

            switch (dialog.decisionType)
            {
                case DecisionType.Yes:
                {
                    // Retrying re-runs Matching inside this coroutine. Because rankMatchMode is
                    // already set, no new lottery is sent and the cached aiId of 0 reopens online
                    // matching.
                    yield return Matching();
                    yield break;
                }
                case DecisionType.No:
                default:
                {
                    yield break;
                }
            }
        }
        else if (resultMatching == BattleStarter.ResultMatching.Success)
        {
            // Hands the opponent's partner id, leader card id and costume path to the open
            // matching dialog.
            _matchingDialog.MatchingSuccess(partnerId, leaderCardId, costumePath);
        }
        else
        {
            // Any other result simply closes the dialog and returns.
            UIManager.Instance.HideDialog();
            yield break;
        }

        // Waits 2 seconds after a success before sending the ready signal.
        yield return new WaitForSeconds(2);
        PhotonManager.Instance.OnRpcReady();
    }

    /// <summary>
    /// Shows a number as digit sprites, one per child Image. All children are hidden first. Leading
    /// zeros stay hidden unless a zero falls on the last child's index. The last child always
    /// receives sprite 10 at the end, replacing any digit written at that index. For example, "12"
    /// with four children shows sprites 1 and 2 on children 0 and 1, keeps child 2 hidden, and puts
    /// sprite 10 on child 3.
    /// </summary>
    private void SetSpriteNumber(string intString,GameObject imagesParent)
    {
        var isFirst = true;
        // Children() from Unity.Linq yields the direct children in hierarchy order, so digit i
        // maps to child i.
        var images = imagesParent.Children().Select(x => x.GetComponent<Image>()).ToArray();
        foreach (var image in images)
        {
            image.gameObject.SetActive(false);
        }
        for (var i = 0; i < intString.Length; i++)
        {
            // Each character must be a decimal digit, because int.Parse throws otherwise.
            var result = int.Parse(intString[i].ToString());
            // isFirst stays true only while every digit so far has been zero, which is how leading
            // zeros are recognised.
            if (isFirst && result == 0)
            {
                if (i != images.Length - 1)
                {
                    images[i].gameObject.SetActive(false);
                    continue;
                }
                else
                {
                    images[i].sprite = _rankNumberlist.GetSprite(0);
                    images[i].gameObject.SetActive(true);
                    isFirst = false;
                }
            }
            else
            {
                images[i].sprite = _rankNumberlist.GetSprite(result);
                images[i].gameObject.SetActive(true);
                isFirst = false;
            }
        }
        images[images.Length-1].sprite = _rankNumberlist.GetSprite(10);
        images[images.Length-1].gameObject.SetActive(true);
    }

    public override IEnumerator OnPreShow()
    {
        // Loads the homunculus rate before the page shows; the result is stored without checking
        // HasError.
        if (UserDataRepository.Instance.multiBattleHomeModel.IsHomunculusEvent())
        {
            var homuRateApi =
                ObservableClient.Get<EventHomunculusRateResponse>(
                    string.Format("multibattle/homunculus/rate/{0}",
                        UserDataRepository.Instance.multiBattleHomeModel.Schedule
                            .FirstOrDefault(x => x.EventType == 5).EventId), true);
            yield return homuRateApi;
            _rateModel = homuRateApi.Result;
        }
        else if (UserDataRepository.Instance.multiBattleHomeModel.IsChristmasEvent() && Configs.IsDevelop)
        {
            // The Christmas rate is fetched only in development builds and only feeds the debug
            // lottery label.
            var homuRateApi =
                ObservableClient.Get<EventHomunculusRateResponse>(
                    string.Format("multibattle/xmas/rate/{0}",
                        UserDataRepository.Instance.multiBattleHomeModel.Schedule
                            .FirstOrDefault(x => x.EventType == 7).EventId), true);
            yield return homuRateApi;
            _rateModel = homuRateApi.Result;
            DebugLotText(_rateModel.Rate.Rate);
        }
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();
        // Applies the rank-match variant of the reusable profile.
        _profile.SetInformation(ReuseProfile.ProfileType.RankMatch);

        _eventObject.SetActive(UserDataRepository.Instance.multiBattleHomeModel.IsHomunculusEvent());

        if (UserDataRepository.Instance.multiBattleHomeModel.IsHomunculusEvent())
        {
            //イベント開催中
            StartCoroutine(ShowDialog());
            // The ShowDialog coroutine started above reopens the event dialog only if a homunculus
            // hit is still pending. DisplayRate reads the _rateModel that OnPreShow loads in this
            // same event case.
            DisplayRate();
            // Each branch loads the banner from the schedule entry of the active event; Subscribe
            // starts the load without waiting for it.
            AssetLoader.Instance.SetTextureAsObservable(UserDataRepository.Instance.multiBattleHomeModel.Schedule
                 .FirstOrDefault(x => x.EventType == 5).ImagePath, banner: _banner)
                .Subscribe();
        }
        else if (UserDataRepository.Instance.multiBattleHomeModel.IsHalloweenEvent())
        {
            AssetLoader.Instance.SetTextureAsObservable(UserDataRepository.Instance.multiBattleHomeModel.Schedule
                    .FirstOrDefault(x => x.EventType == 6).ImagePath, banner: _banner)
                .Subscribe();
        }
        else if (UserDataRepository.Instance.multiBattleHomeModel.IsChristmasEvent())
        {
            // Reopens the Christmas dialog if a hit is still pending; ShowDialog_Christmas does
            // nothing otherwise.
            StartCoroutine(ShowDialog_Christmas());
            AssetLoader.Instance.SetTextureAsObservable(UserDataRepository.Instance.multiBattleHomeModel.Schedule
                    .FirstOrDefault(x => x.EventType == 7).ImagePath, banner: _banner)
                .Subscribe();
        }
        else
        {
            AssetLoader.Instance.SetTextureAsObservable(UserDataRepository.Instance.multiBattleHomeModel.Schedule
                    .FirstOrDefault(x => x.EventType == 1).ImagePath, banner: _banner)
                .Subscribe();
        }
        // The rank number is drawn only when the title, compared case-insensitively through
        // ToLower, equals "god".
        if (UserDataRepository.Instance.rankMatchStatus.Title.ToLower().Equals("god"))
        {
            SetSpriteNumber(UserDataRepository.Instance.rankMatchStatus.Ranking.ToString(),_rank);
        }
    }

    public string GetTitle() => LangaugeManager.Instance.LocalizeText("Title_Multi");
    public string GetSubTitle() => LangaugeManager.Instance.LocalizeText("SubTitle_MatchRank");

    public void OnBack()
    {
        UIManager.Instance.HidePage();
    }

    public void OnHelp()
    {
        Application.OpenURL("http://game-site.example/webview/help/multi.html#sub02");
    }


    /// <summary>
    /// The page asks for the red background colour.
    /// </summary>
    BgEffectParts.ColorCategory IBgEffect.GetBgColor() => BgEffectParts.ColorCategory.Red;

    /// <summary>
    /// Development-only path that forces a Christmas event: it calls the lottery endpoint with an
    /// extra trailing segment and goes straight to the cut-in without checking the lottery result.
    /// </summary>
    IEnumerator DebugEventBattle_Christmas()
    {
        battleType = BattleType.Christmas;
        int eventId = UserDataRepository.Instance.multiBattleHomeModel.Schedule.FirstOrDefault(x => x.EventType == 7).EventId;
        var lotteryApi =
            ObservableClient.Get<EventChristmasLotteryResponse>(
                string.Format("multibattle/xmas/lottery/{0}/1",eventId), true);
        yield return lotteryApi;
        _christmasLotteryModel = lotteryApi.Result.Lottery;
        // ToYieldInstruction waits for the texture to load, because the size step below reads
        // mainTexture.
        yield return AssetLoader.Instance.SetTextureAsObservable(_christmasLotteryModel.Santa.ImagePath, banner: _cutIn)
            .ToYieldInstruction();
        var rect = _cutIn.GetComponent<RectTransform>();
        // Resizes the cut-in to the texture's pixel width and height so the image is drawn at its
        // native size.
        rect.sizeDelta = new Vector2(_cutIn.mainTexture.width,_cutIn.mainTexture.height);
        using (GetGuardDisposable())
        {
            yield return CutIn_Christmas();
            // The dialog coroutine is started rather than yielded, so the guard is released when
            // the cut-in ends, before the player answers the dialog.
            StartCoroutine(ShowDialog_Christmas());
        }
    }

    /// <summary>
    /// Runs the Christmas lottery. A result of 1 leads to the cut-in and the event dialog; any
    /// other result falls back to rank matching.
    /// </summary>
    private IEnumerator LotteryChristmas()
    {
        int eventId = UserDataRepository.Instance.multiBattleHomeModel.Schedule
            .FirstOrDefault(x => x.EventType == 7).EventId;
        var lotteryApi =
            ObservableClient.Get<EventChristmasLotteryResponse>(
                string.Format("multibattle/xmas/lottery/{0}",eventId), true);
        yield return lotteryApi;
        // On error the lock is cleared so the player can tap Start again.
        if (lotteryApi.HasError)
        {
            isTask = false;
            Debug.LogError(lotteryApi.Error);
            yield break;
        }
        _christmasLotteryModel = lotteryApi.Result.Lottery;
        // 抽選結果が1（イベント発生）
        if (_christmasLotteryModel.Lottery == 1)
        {
            battleType = BattleType.Christmas;
            // The first guard and loading scope covers only the texture load, so the loading
            // indicator is gone before the cut-in plays.
            using (GetGuardDisposable())
            {
                using (LoadingManager.Instance.GetLoadingDisposable())
                {
                    yield return AssetLoader.Instance
                        .SetTextureAsObservable(_christmasLotteryModel.Santa.ImagePath, banner: _cutIn)
                        .ToYieldInstruction();
                    var rect = _cutIn.GetComponent<RectTransform>();
                    rect.sizeDelta = new Vector2(_cutIn.mainTexture.width,_cutIn.mainTexture.height);
                }
            }

            // The second guard blocks input for the length of the cut-in animation.
            using (GetGuardDisposable())
            {
                yield return CutIn_Christmas();
                StartCoroutine(ShowDialog_Christmas());
            }
        }
        else
        {

            // A miss sets RankMatch, so later Start taps go straight to Matching without another
            // Christmas lottery.
            battleType = BattleType.RankMatch;
            StartCoroutine(Matching());
         
        }
    }
    /// <summary>
    /// Shows the Christmas event dialog only while battleType is Christmas, so calling it from
    /// OnShowStart is harmless when nothing is pending.
    /// </summary>
    private IEnumerator ShowDialog_Christmas()
    {
        if (battleType == BattleType.Christmas)
        {
            var dialog = UIManager.Instance.ShowDialog(Dialog.EventBattle,
                data:new EventBattleDialogData()
                    {lotteryModel = _christmasLotteryModel, eventType = 7}
            );
            yield return dialog.WaitForDecide();
            switch (dialog.decisionType)
            {
                case DecisionType.Yes:
                {
                    using (GetGuardDisposable())
                    using (LoadingManager.Instance.GetLoadingDisposable())
                    {
                        // The "EventType" preference and eventID follow the EventType 7 entry, but
                        // the eventId passed to StartAiBattle comes from the EventType 1 entry.
                        PlayerPrefs.SetInt("EventType", 7);
                        UserDataRepository.Instance.eventID = UserDataRepository.Instance.multiBattleHomeModel.Schedule
                            .FirstOrDefault(x => x.EventType == 7).EventId.ToString();
                        var eventId = UserDataRepository.Instance.multiBattleHomeModel.Schedule
                            .FirstOrDefault(x => x.EventType == 1).EventId;
                        // The AI battle id comes from the lottery result;
                        // EventBattleCallback_Christmas runs once the battle is ready.
                        yield return BattleStarter.Instance.StartAiBattle(
                            _christmasLotteryModel.Santa.AiBattleId, EventBattleCallback_Christmas,
                            type: global::BattleType.CPU, eventId: eventId.ToString());
                    }
                    break;
                }
                case DecisionType.No:
                {
                    // Declining sets None so the next Start runs a fresh lottery instead of
                    // matching directly.
                    battleType = BattleType.None;
                    if (Configs.IsDevelop)
                    {
                        // Development builds refresh the debug rate label after a decline.
                        var homuRateApi =
                            ObservableClient.Get<EventHomunculusRateResponse>(
                                string.Format("multibattle/xmas/rate/{0}",
                                    UserDataRepository.Instance.multiBattleHomeModel.Schedule
                                        .FirstOrDefault(x => x.EventType == 7).EventId), true);
                        yield return homuRateApi;
                        _rateModel = homuRateApi.Result;
                        DebugLotText(_rateModel.Rate.Rate);
                    }
                    isTask = false;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Slides the cut-in image in from the right edge over 0.4 s with a linear ease, holds it for
    /// 1.5 s, then moves it to the left edge while fading it out over DEFAULT_TWEEN_DURATION. On
    /// completion it resets the image off-screen right and transparent.
    /// </summary>
    private IEnumerator CutIn_Christmas()
    {
        var isEnd = false;
        DOTween.Sequence()
            .OnStart(() =>
            {
                _cutIn.transform.localPosition = new Vector3(Screen.width, _cutIn.transform.localPosition.y,
                    _cutIn.transform.localPosition.z);
                // A tween with zero duration sets the image fully opaque at once before the slide.
                DOTween.ToAlpha(() => _cutIn.color, color => _cutIn.color = color, 1, 0f);
            })
            .Append(_cutIn.transform.DOLocalMoveX(0, 0.4f).SetEase(Ease.Linear))
            .AppendInterval(1.5f)
            .Append(_cutIn.transform.DOLocalMoveX(-Screen.width, DEFAULT_TWEEN_DURATION))
            .Join(DOTween.ToAlpha(() => _cutIn.color, color => _cutIn.color = color, 0, DEFAULT_TWEEN_DURATION))
            .OnComplete(() =>
            {
                _cutIn.transform.localPosition = new Vector3(Screen.width, _cutIn.transform.localPosition.y,
                    _cutIn.transform.localPosition.z);
                DOTween.ToAlpha(() => _cutIn.color, color => _cutIn.color = color, 0, 0f);
                isEnd = true;
            });
        // WaitUntil polls isEnd each frame, so the caller resumes only after OnComplete has run.
        yield return new WaitUntil(() => isEnd);
    }

    /// <summary>
    /// Runs when the Christmas AI battle is ready: it calls ResetResultData first and only then
    /// sets this battle's flags.
    /// </summary>
    private void EventBattleCallback_Christmas()
    {
        //リザルトデータをリセット
        UserDataRepository.Instance.ResetResultData();
        battleType = BattleType.None;
        UserDataRepository.Instance.isRankMatchCPU = true;
        UserDataRepository.Instance.isChristmasResult = true;
        // Writes the same eventID/battleId key as the other battle paths before the scene change.
        PlayerPrefs.SetString("prefix_playerprefs_battle_result", UserDataRepository.Instance.eventID + "/" + UserDataRepository.Instance.battleId);
        isTask = false;
        SceneManager.LoadScene(Scene.Battle.ToString());
    }
    
    
    /// <summary>
    /// Development-only path that forces a homunculus event the same way DebugEventBattle_Christmas
    /// forces a Christmas one.
    /// </summary>
    private IEnumerator DebugEventBattle()
    {
        battleType = BattleType.Homunculus;
        
        int eventId = UserDataRepository.Instance.multiBattleHomeModel.Schedule.FirstOrDefault(x => x.EventType == 5).EventId;
        var lotteryApi =
            ObservableClient.Get<EventHomunculusLotteryResponse>(
                string.Format("multibattle/homunculus/lottery/{0}/1",eventId), true);
        yield return lotteryApi;
        _homunculusLotteryModel = lotteryApi.Result.Lottery;
        yield return AssetLoader.Instance.SetTextureAsObservable(_homunculusLotteryModel.Homunculus.ImagePath, banner: _cutIn)
            .ToYieldInstruction();
        var rect = _cutIn.GetComponent<RectTransform>();
        rect.sizeDelta = new Vector2(_cutIn.mainTexture.width,_cutIn.mainTexture.height);
        using (GetGuardDisposable())
        {
            yield return CutIn();
            StartCoroutine(ShowDialog());
        }
    }

    private void DebugLotText(int lot)
    {
        // For example, 35 produces the debug label with "35%" on its second line.
        _debugLot.text = $"デバッグ用\n出現率 : {lot}%";
    }
    
    /// <summary>
    /// Runs the homunculus lottery. A result of 1 plays the cut-in and opens the event dialog; any
    /// other result falls back to rank matching.
    /// </summary>
    private IEnumerator LotteryHomunculus()
    {
        int eventId = UserDataRepository.Instance.multiBattleHomeModel.Schedule
            .FirstOrDefault(x => x.EventType == 5).EventId;
        var lotteryApi =
            ObservableClient.Get<EventHomunculusLotteryResponse>(
                string.Format("multibattle/homunculus/lottery/{0}",eventId), true);
        yield return lotteryApi;
        if (lotteryApi.HasError)
        {
            isTask = false;
            Debug.LogError(lotteryApi.Error);
            yield break;
        }
        _homunculusLotteryModel = lotteryApi.Result.Lottery;
        // TurnOfSpeed is copied whenever the response carries a Homunculus, even on a miss.
        if (_homunculusLotteryModel.Homunculus != null)
        {
            UserDataRepository.Instance.eventTurnOfSpeed = _homunculusLotteryModel.Homunculus.TurnOfSpeed;
        }
        // 抽選結果が1（イベント発生）
        if (lotteryApi.Result.Lottery.Lottery == 1)
        {
            // Unlike the Christmas path, the texture load here is not wrapped in a guard or
            // loading scope.
            battleType = BattleType.Homunculus;
            yield return AssetLoader.Instance
                .SetTextureAsObservable(lotteryApi.Result.Lottery.Homunculus.ImagePath, banner: _cutIn)
                .ToYieldInstruction();
            var rect = _cutIn.GetComponent<RectTransform>();
            rect.sizeDelta = new Vector2(_cutIn.mainTexture.width,_cutIn.mainTexture.height);
            Debug.Log("カットイン");
            using (GetGuardDisposable())
            {
                yield return CutIn();
                StartCoroutine(ShowDialog());
            }
        }
        else
        {

            // A miss sets RankMatch, so later Start taps skip the homunculus lottery.
            battleType = BattleType.RankMatch;
            StartCoroutine(Matching());
         
        }
    }

    /// <summary>
    /// Shows the homunculus event dialog only while battleType is Homunculus.
    /// </summary>
    private IEnumerator ShowDialog()
    {
        if (battleType == BattleType.Homunculus)
        {
            var dialog = UIManager.Instance.ShowDialog(Dialog.EventBattle,
            data:new EventBattleDialogData()
                {lotteryModel = _homunculusLotteryModel, eventType = 5}
            );
            yield return dialog.WaitForDecide();
            switch (dialog.decisionType)
            {
                case DecisionType.Yes:
                {
                    using (GetGuardDisposable())
                    using (LoadingManager.Instance.GetLoadingDisposable())
                    {
                        // As in the Christmas path, eventID follows the EventType 5 entry while
                        // StartAiBattle gets the EventType 1 id.
                        PlayerPrefs.SetInt("EventType", 5);
                        UserDataRepository.Instance.eventID = UserDataRepository.Instance.multiBattleHomeModel.Schedule
                            .FirstOrDefault(x => x.EventType == 5)
                            .EventId.ToString();
                        var eventId = UserDataRepository.Instance.multiBattleHomeModel.Schedule
                            .FirstOrDefault(x => x.EventType == 1).EventId;
                        yield return BattleStarter.Instance.StartAiBattle(
                            _homunculusLotteryModel.Homunculus.AiBattleId, EventBattleCallback,
                            type: global::BattleType.CPU, eventId: eventId.ToString());
                    }
                    break;
                }
                case DecisionType.No:
                {
                    using (GetGuardDisposable())
                    using (LoadingManager.Instance.GetLoadingDisposable())
                    {
                        // After a decline the rate is fetched again. If the call fails, the
                        // previous _rateModel is kept and DisplayRate shows that.
                        var homuRateApi =
                            ObservableClient.Get<EventHomunculusRateResponse>(
                                string.Format("multibattle/homunculus/rate/{0}",UserDataRepository.Instance.multiBattleHomeModel.Schedule
                                    .FirstOrDefault(x => x.EventType == 5).EventId));
                        yield return homuRateApi;
                        if (!homuRateApi.HasError)
                        {
                            _rateModel = homuRateApi.Result;
                        }
                        // Resets to None so the next Start tap runs a fresh lottery.
                        battleType = BattleType.None;
                        DisplayRate();
                        isTask = false;
                    }
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Uses the same timeline as CutIn_Christmas: slide in over 0.4 s, hold 1.5 s, slide out and
    /// fade over DEFAULT_TWEEN_DURATION, then reset off-screen right and transparent.
    /// </summary>
    private IEnumerator CutIn()
    {
        var isEnd = false;
        DOTween.Sequence()
            .OnStart(() =>
            {
                _cutIn.transform.localPosition = new Vector3(Screen.width, _cutIn.transform.localPosition.y,
                    _cutIn.transform.localPosition.z);
                DOTween.ToAlpha(() => _cutIn.color, color => _cutIn.color = color, 1, 0f);
            })
            .Append(_cutIn.transform.DOLocalMoveX(0, 0.4f).SetEase(Ease.Linear))
            .AppendInterval(1.5f)
            .Append(_cutIn.transform.DOLocalMoveX(-Screen.width, DEFAULT_TWEEN_DURATION))
            .Join(DOTween.ToAlpha(() => _cutIn.color, color => _cutIn.color = color, 0, DEFAULT_TWEEN_DURATION))
            .OnComplete(() =>
            {
                _cutIn.transform.localPosition = new Vector3(Screen.width, _cutIn.transform.localPosition.y,
                    _cutIn.transform.localPosition.z);
                DOTween.ToAlpha(() => _cutIn.color, color => _cutIn.color = color, 0, 0f);
                isEnd = true;
            });
        yield return new WaitUntil(() => isEnd);
    }

    /// <summary>
    /// Runs when the homunculus AI battle is ready. It resets the result data and sets only
    /// isHomunculusResult; unlike the Christmas callback, it leaves isRankMatchCPU unchanged.
    /// </summary>
    private void EventBattleCallback()
    {
        Debug.Log("イベントバトル開始");
        battleType = BattleType.None;
        //リザルトデータをリセット
        UserDataRepository.Instance.ResetResultData();
        UserDataRepository.Instance.isHomunculusResult = true;
        // Uses the same eventID/battleId result key as the other battle paths.
        PlayerPrefs.SetString("prefix_playerprefs_battle_result", UserDataRepository.Instance.eventID + "/" + UserDataRepository.Instance.battleId);
        isTask = false;
        SceneManager.LoadScene(Scene.Battle.ToString());
    }

    /// <summary>
    /// Maps _rateModel.Rate.Rate to a text key and an icon index: 0–4 gives 1 and icon 0, 5–9 gives
    /// 2 and icon 1, 10–29 gives 3 and icon 2, 30–49 gives 4 and icon 3, and 50 or more gives 5 and
    /// icon 4. For example, a rate of 35 shows EventHomu_RateText4 with icon 3.
    /// </summary>
    private void DisplayRate()
    {
        if (_rateModel.Rate.Rate <= 4)
        {
            _lotText.text =
                string.Format(LangaugeManager.Instance.LocalizeText("EventHomu_RateText1"));
            _rabbitIcons.Change(0);
        }
        else if (_rateModel.Rate.Rate <= 9)
        {
            _lotText.text =
                string.Format(LangaugeManager.Instance.LocalizeText("EventHomu_RateText2"));
            _rabbitIcons.Change(1);
        }
        else if (_rateModel.Rate.Rate <= 29)
        {
            _lotText.text =
                string.Format(LangaugeManager.Instance.LocalizeText("EventHomu_RateText3"));
            _rabbitIcons.Change(2);
        }
        else if (_rateModel.Rate.Rate <= 49)
        {
            _lotText.text =
                string.Format(LangaugeManager.Instance.LocalizeText("EventHomu_RateText4"));
            _rabbitIcons.Change(3);
        }
        else if (_rateModel.Rate.Rate <= 100)
        {
            _lotText.text =
                string.Format(LangaugeManager.Instance.LocalizeText("EventHomu_RateText5"));
            _rabbitIcons.Change(4);
        }
        else if (_rateModel.Rate.Rate > 100)
        {
            _lotText.text =
                string.Format(LangaugeManager.Instance.LocalizeText("EventHomu_RateText5"));
            _rabbitIcons.Change(4);
        }
        else
        {
            _lotText.text =
                string.Format(LangaugeManager.Instance.LocalizeText("EventHomu_RateText1"));
            _rabbitIcons.Change(0);
        }

        // Development builds also show the raw percentage in the debug label.
        if (Configs.IsDevelop)
        {
            DebugLotText(_rateModel.Rate.Rate);
        }
    }
}
