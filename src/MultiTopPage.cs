/*
 * Runs the multiplayer top page, whose buttons open the rank, friend, room or replay screens.
 * OnPreShow loads the multi-battle home data and commons into UserDataRepository. Display, run
 * from OnShowStart, turns the schedule into the rank-period text and an event banner. The rank
 * button first requests the rank-match status for the schedule entry with EventType 1; on error it
 * shows an ended-period dialog, reloads the home data and redraws. isMulti records a mode-button
 * press so that hiding the page keeps the current BGM.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

public class MultiTopPage : PagePresenter, IRightNavigationParts, IHelpParts, IBackButton, IBgEffect
{
    /// <summary>
    /// Takes the event's end month as {0} and day as {1}; the second line is shown smaller through
    /// a rich-text size tag.
    /// </summary>
    private const string SpanFormat = "イベント開催中!\n<size=21>{0}/{1}まで</size>";

    [SerializeField]
    private UI_ButtonWithHelp _rank, _friend, _room, _replay;
    [SerializeField]
    private UnityEngine.UI.Text _span;
    [SerializeField]
    private UnityEngine.UI.Text _eventSpan;
    [SerializeField]
    private UI_SpriteSwitch _eventIcon;
    [SerializeField]
    private ReuseProfile _profile;

    private UserDetailModel _detailModelCache;
    /// <summary>
    /// Set by the rank, friend and room buttons and cleared in OnHideAwake; while it is false,
    /// hiding switches the BGM back.
    /// </summary>
    private bool isMulti;

    private void Start()
    {
        _rank.button.OnClickAsObservable()
            .Subscribe(_ =>
            {
                isMulti = true;
                StartCoroutine(StatusAPI());
            })
            .AddTo(gameObject);

        _friend.button.OnClickAsObservable()
            .Subscribe(_ =>
            {
                // The result flag is set here and again in MultiRoomPage.OnPreShow; the page data
                // picks the friend panel, and the room button below picks the room panel the same
                // way.
                SingletonMonoBehaviour<UserDataRepository>.Instance.isFriendMatchResult = true;
                isMulti = true;
                UIManager.Instance.ShowPage(Page.MultiRoom, true, new MultiRoomPageData { displayType = MultiRoomPage.DisplayType.Friend });
            })
            .AddTo(gameObject);

        _room.button.OnClickAsObservable()
            .Subscribe(_ =>
            {
                SingletonMonoBehaviour<UserDataRepository>.Instance.isRoomMatchResult = true;
                isMulti = true;
                UIManager.Instance.ShowPage(Page.MultiRoom, true, new MultiRoomPageData { displayType = MultiRoomPage.DisplayType.Room });
            })
            .AddTo(gameObject);

        _replay.button.OnClickAsObservable()
            .Subscribe(_ =>
            {
                UIManager.Instance.ShowPage(Page.MultiReplay, true);
            })
            .AddTo(gameObject);
    }

    /// <summary>
    /// The endpoint ends with the EventId of the first schedule entry with EventType 1. On success
    /// the status and the battle-result flag are stored before the rank match page opens. Any error
    /// is handled as an ended event through OpenDialog.
    /// </summary>
    private IEnumerator StatusAPI()
    {
        var statusApi = ObservableClient.Get<MultiBattleRankMatchStatusResponse>($"multibattle/rankmatch/status/{SingletonMonoBehaviour<UserDataRepository>.Instance.multiBattleHomeModel.Schedule.FirstOrDefault(x => x.EventType == 1).EventId}", false);
        yield return statusApi;

        if (statusApi.HasError)
        {
            StartCoroutine(OpenDialog());
            yield break;
        }

        SingletonMonoBehaviour<UserDataRepository>.Instance.rankMatchStatus = statusApi.Result.Status;
        SingletonMonoBehaviour<UserDataRepository>.Instance.isBattleResult = true;

        UIManager.Instance.ShowPage(Page.MultiRankMatch, true);
    }

    private IEnumerator OpenDialog()
    {
        var dialog = UIManager.Instance.ShowDialog(Dialog.Single, new SingleDialogData
        {
            text = "開催期間が終了しました。",
            errorCode = 0,
        });

        yield return dialog.WaitForDecide();

        // WaitWhile keeps waiting as long as decisionType equals Yes, so HideDialog runs only once
        // the decision is something else.
        yield return new WaitWhile(() => dialog.decisionType == DecisionType.Yes);
        UIManager.Instance.HideDialog();

        // The fresh home data lets Display hide the rank-period text once the schedule no longer
        // has an EventType 1 entry.
        var homeApi = ObservableClient.Get<MultiBattleHomeResponse>("multibattle/home");
        yield return homeApi;

        SingletonMonoBehaviour<UserDataRepository>.Instance.multiBattleHomeModel = homeApi.Result.MultiBattleHome;
        SingletonMonoBehaviour<UserDataRepository>.Instance.multiBattleUserDataModel = homeApi.Result.MultiBattleHome.UserData;

        Display();
    }

    /// <summary>
    /// The rank period comes from the first EventType 1 entry, formatted as "M/dd HH:mm ~ M/dd
    /// HH:mm", and the text is hidden when there is no such entry. Display also resets the quest
    /// and result data before filling the event banner.
    /// </summary>
    private void Display()
    {
        // 期間
        if (SingletonMonoBehaviour<UserDataRepository>.Instance.multiBattleHomeModel.Schedule.Any(x => x.EventType == 1))
        {
            var model = SingletonMonoBehaviour<UserDataRepository>.Instance.multiBattleHomeModel.Schedule.FirstOrDefault(x => x.EventType == 1);
            var start = DateTime.Parse(model.StartDate);
            var end = DateTime.Parse(model.EndDate);

            _span.gameObject.SetActive(true);
            _span.text = $"{start.ToString("M/dd HH:mm")} ~ {end.ToString("M/dd HH:mm")}";
        }
        else
        {
            _span.gameObject.SetActive(false);
        }

        _profile.SetInformation(ReuseProfile.ProfileType.MultiTop);

        SingletonMonoBehaviour<UserDataRepository>.Instance.ResetQuestData();
        SingletonMonoBehaviour<UserDataRepository>.Instance.ResetResultData();

        // イベント期間
        _eventSpan.gameObject.SetActive(true);
        // The event checks run in order, Homunculus, Halloween, then Christmas, so only the first
        // match fills the banner; each reads EndDate from the entry with EventType 5, 6 or 7
        // respectively.
        if (SingletonMonoBehaviour<UserDataRepository>.Instance.multiBattleHomeModel.IsHomunculusEvent())
        {
            var endDate = DateTime.Parse(SingletonMonoBehaviour<UserDataRepository>.Instance.multiBattleHomeModel.Schedule.FirstOrDefault(x => x.EventType == 5).EndDate);
            _eventSpan.text = string.Format(SpanFormat, endDate.Month, endDate.Day);
            _eventIcon.gameObject.SetActive(true);
            _eventIcon.Change(0);
        }
        else if (SingletonMonoBehaviour<UserDataRepository>.Instance.multiBattleHomeModel.IsHalloweenEvent())
        {
            var endDate = DateTime.Parse(SingletonMonoBehaviour<UserDataRepository>.Instance.multiBattleHomeModel.Schedule.FirstOrDefault(x => x.EventType == 6).EndDate);
            _eventSpan.text = string.Format(SpanFormat, endDate.Month, endDate.Day);
            _eventIcon.gameObject.SetActive(true);
            _eventIcon.Change(0);
        }
        else if (SingletonMonoBehaviour<UserDataRepository>.Instance.multiBattleHomeModel.IsChristmasEvent())
        {
            var model = SingletonMonoBehaviour<UserDataRepository>.Instance.multiBattleHomeModel.Schedule.FirstOrDefault(x => x.EventType == 7);
            // A Christmas entry with EventId 204 hides the period text, shows icon index 2 instead
            // of 1, and returns early.
            if (model.EventId == 204)
            {
                _eventSpan.gameObject.SetActive(false);
                _eventIcon.gameObject.SetActive(true);
                _eventIcon.Change(2);
                return;
            }

            var endDate = DateTime.Parse(model.EndDate);
            _eventSpan.text = string.Format(SpanFormat, endDate.Month, endDate.Day);
            _eventIcon.gameObject.SetActive(true);
            _eventIcon.Change(1);
        }
        else
        {
            // With no event the text is emptied and the icon hidden, but _eventSpan stays active.
            _eventSpan.text = string.Empty;
            _eventIcon.gameObject.SetActive(false);
        }
    }

    #region PagePresenter

    /// <summary>
    /// Home data must be in the repository before OnShowStart, because Display reads the schedule
    /// from it.
    /// </summary>
    public override IEnumerator OnPreShow()
    {
        var homeApi = ObservableClient.Get<MultiBattleHomeResponse>("multibattle/home");
        yield return homeApi;

        SingletonMonoBehaviour<UserDataRepository>.Instance.multiBattleHomeModel = homeApi.Result.MultiBattleHome;
        SingletonMonoBehaviour<UserDataRepository>.Instance.multiBattleUserDataModel = homeApi.Result.MultiBattleHome.UserData;

        var api = ObservableClient.Get<CommonResponse>("commons");
        yield return api;

        SingletonMonoBehaviour<UserDataRepository>.Instance.common = api.Result.Commons;
    }

    /// <summary>
    /// Switches to BGM_22 as the page starts showing; OnHideAwake may switch back to BGM_02.
    /// </summary>
    public override IEnumerator OnShowAwake()
    {
        SingletonMonoBehaviour<Assets.CRISoundPlayer>.Instance.PlayBgm("BGM_22", true);
        return base.OnShowAwake();
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();
        Display();
    }

    /// <summary>
    /// After a mode button the music is kept and isMulti is reset, so the next hide restores
    /// BGM_02; the replay button does not set isMulti, so a hide after it switches to BGM_02.
    /// </summary>
    public override IEnumerator OnHideAwake()
    {
        if (isMulti)
        {
            isMulti = false;
        }
        else
        {
            SingletonMonoBehaviour<Assets.CRISoundPlayer>.Instance.PlayBgm("BGM_02", true);
        }

        return base.OnHideAwake();
    }

    #endregion PagePresenter

    #region IRightNavigationParts

    string IRightNavigationParts.GetTitle()
    {
        return LangaugeManager.Instance.LocalizeText("Title_Multi");
    }

    #endregion IRightNavigationParts

    #region IHelpParts

    void IHelpParts.OnHelp()
    {
        UnityEngine.Application.OpenURL("http://help.example/webview/help/multi.html#sub01"); // マルチバトルのHTMLへのリンク
    }

    #endregion IHelpParts

    #region IBackButton

    void IBackButton.OnBack()
    {
        UIManager.Instance.HidePage();
    }

    #endregion IBackButton

    #region IBgEffect

    BgEffectParts.ColorCategory IBgEffect.GetBgColor()
    {
        return BgEffectParts.ColorCategory.Red;
    }

    #endregion IBgEffect
}
