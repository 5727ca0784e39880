/*
 * Shows an event result page with toy counts and ranking taken from the shared rank match result
 * model. The page uses either the EventChristmas or the EventValentine localized texts, depending
 * on whether the first schedule entry with EventType 7 has event id 204. OnShowStart chooses the
 * layout, reads the model, fills in the text, resets the reward-up parts to their start anchors
 * and starts PageTask. PageTask keeps Next hidden until the optional reward-up animation ends. The
 * tween callback, the coroutine and the Next handler share the m_bSpeedClrANM flag. Hiding the
 * page kills both tween sequences.
 */
using UnityEngine;
using System.Collections;
using UniRx;
using UnityEngine.UI;
using DG.Tweening;
using System.Linq;

public class BattleResultChristmasPageData : ReceivableDataBase
{
    public bool winner = false;
}

public class BattleResultChristmasPage : PagePresenter, IDataReceiver
{

    private const int limitLineWardNum = 10;

    [SerializeField]
    private BattleResultChristmasUI resultUI;

    // Next
    [SerializeField]
    private Button _next;

    /// <summary>
    /// Set through SetReceivableData and used only in the 204 layout, where it chooses the win or
    /// lose text and the item sprite.
    /// </summary>
    private bool winner = false;

    /// <summary>
    /// Snapshot of the repository's rankMatchResultModel, taken in OnShowStart and read by SetInfo
    /// and PageTask.
    /// </summary>
    MultiBattleRankMatchResultModel m_Result;

    // ランクマッチ報酬アップ演出
    private bool m_bSpeedClrANM = false;

    /// <summary>
    /// Event id read on each show and compared with 204 in both OnShowStart and SetInfo.
    /// </summary>
    private int eventId;

    // Use this for initialization
    void Start()
    {
        _next.OnClickAsObservable().Subscribe(_ =>
        {
            // 演出中は操作させない
            if (m_bSpeedClrANM)
            {
                // The tap is dropped rather than queued, so a tap during the animation has no
                // later effect.
                return;
            }

            // Unlike the campaign page, this page has no isBattleResult check: any non-CPU match
            // goes to the follow-friend page, and a CPU rank match goes to Home.
            if (!SingletonMonoBehaviour<UserDataRepository>.Instance.isRankMatchCPU)
            {
                SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.BattleResultFollowFriend);
            }
            else
            {
                UnityEngine.SceneManagement.SceneManager.LoadScene(Scene.Home.ToString());
            }
        })
        .AddTo(this.gameObject);
    }

    /// <summary>
    /// Started from OnShowStart. The animation runs only when Halloween_IsLifeBonus equals 1;
    /// otherwise the flag is cleared, and the wait ends without any tween.
    /// </summary>
    private IEnumerator PageTask()
    {
        _next.gameObject.SetActive(false);

        if (m_Result.Halloween_IsLifeBonus == 1)
        {
            RankRewardUpAnim();
        }
        else
        {
            m_bSpeedClrANM = false;
        }

        // Checked every frame until the callback at the end of the background sequence clears the
        // flag. Both sequences last rankupInSec, then rankupStopIntervalSec, then rankupInSec
        // again, so they finish together and one callback is enough.
        yield return new WaitUntil(() => m_bSpeedClrANM == false);

        _next.gameObject.SetActive(true);

    }

    /// <summary>
    /// 現在情報を表示
    /// </summary>
    private void SetInfo()
    {
        // In the 204 layout, winner chooses the win or lose text and item sprite 0 or 1; otherwise
        // one GetToyText string is used whatever the outcome. Each format string receives
        // Christmas_GetToy and Christmas_AfterToy as its first and second arguments.
        if (eventId == 204)
        {
            if (winner)
            {
                resultUI.ChristmasGetToy.text = string.Format(SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("EventValentine_WinText"), m_Result.Christmas_GetToy, m_Result.Christmas_AfterToy);
                resultUI.item.Change(0);
            }
            else
            {
                resultUI.ChristmasGetToy.text = string.Format(SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("EventValentine_LoseText"), m_Result.Christmas_GetToy, m_Result.Christmas_AfterToy);
                resultUI.item.Change(1);
            }
        }
        else
        {
            resultUI.ChristmasGetToy.text = string.Format(SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("EventChristmas_GetToyText"), m_Result.Christmas_GetToy, m_Result.Christmas_AfterToy);
        }

        // The rank comes from Halloween_AfterRank with a 位 suffix; rank 5 shows as 5位.
        resultUI.ChristmasRanking.text = string.Format("{0}位", m_Result.Halloween_AfterRank);
    }

    private void SetStartPos()
    {
        // Done on every show because Kill(false) can stop a tween midway and leave the parts away
        // from their start anchors.
        resultUI.rewardupParts.position = resultUI.rewardupStart.position;
        resultUI.rewardupBgParts.position = resultUI.rewardupBgStart.position;
    }

    // ランク達成によって報酬数がアップしたときの演出
    private void RankRewardUpAnim()
    {
        // Set before the tweens are built, so PageTask's wait and the Next guard see it straight
        // away.
        m_bSpeedClrANM = true;

        // Each sequence moves its part to the end anchor with OutCirc easing, holds it there, then
        // moves it back to the start anchor.
        resultUI.rewardupAnimSeq = DOTween.Sequence();
        resultUI.rewardupAnimSeq.Append(resultUI.rewardupParts.DOMove(resultUI.rewardupEnd.position, resultUI.rankupInSec).SetEase(Ease.OutCirc)).
                                    AppendInterval(resultUI.rankupStopIntervalSec).
                                    Append(resultUI.rewardupParts.DOMove(resultUI.rewardupStart.position, resultUI.rankupInSec).SetEase(Ease.OutCirc));

        resultUI.rewardupBgAnimSeq = DOTween.Sequence();
        resultUI.rewardupBgAnimSeq.Append(resultUI.rewardupBgParts.DOMove(resultUI.rewardupBgEnd.position, resultUI.rankupInSec).SetEase(Ease.OutCirc)).AppendInterval(resultUI.rankupStopIntervalSec).
                                    Append(resultUI.rewardupBgParts.DOMove(resultUI.rewardupBgStart.position, resultUI.rankupInSec).SetEase(Ease.OutCirc)).AppendCallback(() => 
                                    {
                                        m_bSpeedClrANM = false;
                                    });
    }

    // PagePresenterの仮想関数をoverrideすることで、各シーンの独自の処理を記述できます
    protected override void OnShowStart()
    {
        base.OnShowStart();

        eventId = SingletonMonoBehaviour<UserDataRepository>.Instance.multiBattleHomeModel.Schedule.FirstOrDefault(x => x.EventType == 7).EventId;

        // The 204 layout shows the line and item, hides BG, and uses title sprite 1 with the
        // EventValentine caution. The other layout reverses these and uses sprite 0.
        if (eventId == 204)
        {
            resultUI.line.gameObject.SetActive(true);
            resultUI.BG.gameObject.SetActive(false);
            resultUI.item.gameObject.SetActive(true);
            resultUI.caution.text = SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("EventValentine_Caution");
            resultUI.titleBG.Change(1);
        }
        else
        {
            resultUI.line.gameObject.SetActive(false);
            resultUI.BG.gameObject.SetActive(true);
            resultUI.item.gameObject.SetActive(false);
            resultUI.caution.text = SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("EventChristmas_Caution");
            resultUI.titleBG.Change(0);
        }

        m_Result = SingletonMonoBehaviour<UserDataRepository>.Instance.rankMatchResultModel;

        // Cleared before PageTask starts, so a flag left set by a tween killed midway does not
        // keep Next hidden.
        m_bSpeedClrANM = false;

        // 現在情報を表示
        SetInfo();

        // 出現座標に初期化
        SetStartPos();

        StartCoroutine(PageTask());
    }

    protected override void OnHideComplete()
    {
        base.OnHideComplete();
        // Kill(false) stops the sequences without completing them, so the final callback that
        // clears m_bSpeedClrANM does not run. That is why OnShowStart resets the flag.
        resultUI.rewardupAnimSeq.Kill(false);
        resultUI.rewardupBgAnimSeq.Kill(false);
    }

    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        var d = data as BattleResultChristmasPageData;
        winner = d.winner;
    }
}
