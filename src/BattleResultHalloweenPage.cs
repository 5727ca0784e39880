/*
 * Runs the two-page battle result screen for the candy event. OnShowStart reads
 * rankMatchResultModel, resets per-show state, fills the texts, places the slide-in parts, sets up
 * the candy meter and starts PageTask. PageTask hides Next, may play a bonus slide-in that blocks
 * both itself and Next through m_bSpeedClrANM, and animates the meter once on a win. If the final
 * count reached the shown reward's threshold, it rebuilds the meter for the following reward and
 * animates it again. The first Next press swaps to the second page, and the next press leaves for
 * the follow page or Home.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UniRx;
using DG.Tweening;

using Assets;

/// <summary>
/// Payload delivered through IDataReceiver. winner selects the win or lose text, the chocoImage
/// index, the break count and whether the first meter pass runs.
/// </summary>
public class BattleResultHalloweenPageData : ReceivableDataBase {
    
    public bool winner;
}

public class BattleResultHalloweenPage : PagePresenter, IDataReceiver
{
    /// <summary>
    /// Reward names of this many characters or more get a line break before the "×count" suffix.
    /// For example, a 10-character name wraps and a 9-character one stays on one line.
    /// </summary>
    const int limitLineWardNum = 10;

    [SerializeField]
    BattleResultHalloweenUI resultUI;

    [SerializeField]
    private Button _next;

    // 勝ったかどうか
    private bool winner;
    /// <summary>
    /// Set by the first SetRewardItemInfo call when the final count reaches the shown reward's
    /// threshold. It tells PageTask to run a second meter pass.
    /// </summary>
    private bool nextSlider;

    // 結果
    private MultiBattleRankMatchResultModel m_Result;

    /// <summary>
    /// Meter values: ST is the slider minimum and the count tween's start, ED the slider maximum,
    /// NOW the initial slider value, and TRG the animation target. FIN only feeds the nextSlider
    /// test.
    /// </summary>
    int m_iPoint_ST;
    int m_iPoint_ED;
    int m_iPoint_NOW;
    int m_iPoint_TRG;
    int m_iPoint_FIN;

    /// <summary>
    /// True while the bonus slide-in plays. Next clicks are ignored and PageTask waits until the
    /// background sequence's final callback sets it back to false.
    /// </summary>
    bool m_bSpeedClrANM;

    /// <summary>
    /// Index into resultUI.pages: 0 for the first page, 1 after the first Next press.
    /// </summary>
    int nowCount;

    /// <summary>
    /// Set by AllGetReward. It stops ExpUpAnim from tweening the slider, so only the count text
    /// moves.
    /// </summary>
    bool allGetReward;

    void Start()
    {
        _next.OnClickAsObservable().Subscribe(_ =>
        {
            // 報酬上限アニメ中は飛ばさない
            if (m_bSpeedClrANM)
            {
                return;
            }

            // The first press only swaps pages. A win gives chocoImage index 1 and a break count
            // of 3, and a loss gives index 0 and a count of 1.
            if(nowCount == 0)
            {
                CRISoundPlayer.Instance.PlaySe("SE_122");
                resultUI.pages[nowCount].SetActive(false);
                nowCount++;

                resultUI.pages[nowCount].SetActive(true);
                resultUI.chocoImage.Change(winner ? 1 : 0);
                resultUI.breakText.text = string.Format(LangaugeManager.Instance.LocalizeText("EventHalloween_ChocoBreakText"), winner ? 3 : 1);
                return;
            }

            // CPU戦なら遷移しない
            if (!UserDataRepository.Instance.isRankMatchCPU)
            {
                UIManager.Instance.ShowPage(Page.BattleResultFollowFriend, false);
            }
            else
            {
                SceneManager.LoadScene(Scene.Home.ToString());
            }
        }).AddTo(gameObject);
    }

    // ボーナス獲得ページ処理
    IEnumerator PageTask()
    {
        // Next stays hidden until every animation step below has finished.
        _next.gameObject.SetActive(false);

        // キャンペーン発生
        if (m_Result.Halloween_IsLifeBonus == 1)
        {
            RankRewardUpAnim();
        }
        else
        {
            m_bSpeedClrANM = false;
        }
        // With no bonus the flag is already false, so this passes at once. Otherwise it lasts
        // until the background sequence's callback runs.
        yield return new WaitUntil(() => !m_bSpeedClrANM);

        if (winner)
        {
            // Only a win runs the first meter pass. The second pass below depends on nextSlider
            // alone.
            yield return StartCoroutine(ExpUpAnim());
        }

        if (nextSlider)
        {
            // After a one-second pause the meter is rebuilt from the reached reward toward the
            // next one and animated again.
            yield return new WaitForSeconds(1.0f);

            SetRewardItemInfo(true);
            yield return StartCoroutine(ExpUpAnim());
        }

        _next.gameObject.SetActive(true);
    }

    // 情報をセットする
    void SetInfo()
    {
        // Takes the absolute value of the candy change, so a loss of -5 is shown as 5 in the lose
        // text.
        var candy = m_Result.Halloween_GetCandy > 0 ?
                    m_Result.Halloween_GetCandy : -m_Result.Halloween_GetCandy;
        resultUI.HalloweenGetCandy.text = string.Format(winner ? LangaugeManager.Instance.LocalizeText("EventHalloween_WinText") : LangaugeManager.Instance.LocalizeText("EventHalloween_LoseText"), candy);
        resultUI.HalloweenCurrentCandy.text = "(現在の所持数:" + m_Result.Halloween_NowCandy.ToString() + "個)";
        resultUI.HalloweenRanking.text = string.Format("{0}位", m_Result.Halloween_AfterRank);
    }

    // アイテム関係の情報をセットする
    void SetRewardItemInfo(bool next = false)
    {
        // Hides the reached icon and re-shows the slash and max texts that AllGetReward may have
        // hidden, before a reward is chosen.
        resultUI.getIcon.gameObject.SetActive(false);

        resultUI.HalloweenCandySliderSlash.gameObject.SetActive(true);
        resultUI.HalloweenCandySliderMax.gameObject.SetActive(true);

        // アイテム関係の情報をセット
        int itemType = 0;
        int itemId = 0;
        int itemNum = 0;
        string itemName = string.Empty;

        // ボーナスページを表示しない。
        if (!next)
        {
            // 前回
            m_iPoint_ST = m_Result.Halloween_BeforeCandy;
            m_iPoint_NOW = m_Result.Halloween_BeforeCandy;
            m_iPoint_TRG = m_Result.Halloween_AfterCandy;
            m_iPoint_FIN = m_Result.Halloween_AfterCandy;

            // First pass, where ED comes from the chosen reward. With no current reward, or when
            // BeforeCandy already exceeds the current threshold and AfterCandy meets it, the next
            // reward is used; otherwise the current one is. Example: threshold 50, Before 40,
            // After 60 falls to the current reward with ED 50.
            if (m_Result.Halloween_NowCandyReward == null)
            {
                // 次の報酬
                itemType = m_Result.Halloween_NextCandyReward.ItemType;
                itemId = m_Result.Halloween_NextCandyReward.ItemId;
                itemNum = m_Result.Halloween_NextCandyReward.ItemNum;
                itemName = m_Result.Halloween_NextCandyReward.ItemName;
                m_iPoint_ED = m_Result.Halloween_NextCandyReward.Point;
            }
            else if (m_Result.Halloween_BeforeCandy > m_Result.Halloween_NowCandyReward.Point &&
                    m_Result.Halloween_AfterCandy >= m_Result.Halloween_NowCandyReward.Point)
            {
                // Past the current reward with no next one left, the meter switches to the
                // all-received display and nothing below runs.
                if (m_Result.Halloween_NextCandyReward == null)
                {
                    AllGetReward();
                    return;
                }

                // 次の報酬
                itemType = m_Result.Halloween_NextCandyReward.ItemType;
                itemId = m_Result.Halloween_NextCandyReward.ItemId;
                itemNum = m_Result.Halloween_NextCandyReward.ItemNum;
                itemName = m_Result.Halloween_NextCandyReward.ItemName;
                m_iPoint_ED = m_Result.Halloween_NextCandyReward.Point;
            }
            else
            {
                // 今の報酬
                itemType = m_Result.Halloween_NowCandyReward.ItemType;
                itemId = m_Result.Halloween_NowCandyReward.ItemId;
                itemNum = m_Result.Halloween_NowCandyReward.ItemNum;
                itemName = m_Result.Halloween_NowCandyReward.ItemName;
                m_iPoint_ED = m_Result.Halloween_NowCandyReward.Point;
            }

            AssetLoader.Instance.SetTextureAsObservable(resultUI.rewardIcon, itemType, itemId).Subscribe();
            resultUI.rewardText.text = itemName;
            // For example, AfterCandy 60 against ED 50 makes this true, so PageTask runs a second
            // pass.
            nextSlider = m_iPoint_FIN >= m_iPoint_ED;

            if(limitLineWardNum <= resultUI.rewardText.text.Length)
            {
                resultUI.rewardText.text += "\n";
            }

            resultUI.rewardText.text += "　×" + itemNum.ToString();

            // メーター設定
            resultUI.HalloweenCandySlider.minValue = m_iPoint_ST;
            resultUI.HalloweenCandySlider.maxValue = m_iPoint_ED;
            resultUI.HalloweenCandySlider.value = m_iPoint_NOW;
            resultUI.HalloweenCandySliderCount.text = m_iPoint_ST.ToString();
            resultUI.HalloweenCandySliderMax.text = m_iPoint_ED.ToString();
        }
        else if(next)
        {
            // Second pass with no further reward: switch to the all-received display, with the
            // count starting at the current reward's threshold.
            if(m_Result.Halloween_NextCandyReward == null)
            {
                AllGetReward(m_Result.Halloween_NowCandyReward.Point);
                return;
            }

            // 前回
            m_iPoint_ST = m_Result.Halloween_NowCandyReward.Point;
            m_iPoint_ED = m_Result.Halloween_NextCandyReward.Point;
            m_iPoint_NOW = m_Result.Halloween_BeforeCandy - m_Result.Halloween_NowCandyReward.Point;
            m_iPoint_TRG = m_Result.Halloween_AfterCandy;
            m_iPoint_FIN = m_Result.Halloween_AfterCandy;

            // 次の報酬
            itemType = m_Result.Halloween_NextCandyReward.ItemType;
            itemId = m_Result.Halloween_NextCandyReward.ItemId;
            itemNum = m_Result.Halloween_NextCandyReward.ItemNum;
            itemName = m_Result.Halloween_NextCandyReward.ItemName;

            AssetLoader.Instance.SetTextureAsObservable(resultUI.rewardIcon, itemType, itemId).Subscribe();
            resultUI.rewardText.text = itemName;

            if (limitLineWardNum <= resultUI.rewardText.text.Length)
            {
                resultUI.rewardText.text += "\n";
            }
            resultUI.rewardText.text += "　×" + itemNum.ToString();

            // メーター設定
            resultUI.HalloweenCandySlider.minValue = m_iPoint_ST;
            resultUI.HalloweenCandySlider.maxValue = m_iPoint_ED;
            resultUI.HalloweenCandySlider.value = m_iPoint_NOW;
            resultUI.HalloweenCandySliderCount.text = m_iPoint_ST.ToString();
            resultUI.HalloweenCandySliderMax.text = m_iPoint_ED.ToString();
        }
    }

    /// <summary>
    /// Shows the slider full from 0 to AfterCandy and hides the max text and reward icon. The count
    /// animates from ST to AfterCandy, where ST is BeforeCandy when now is 0 and otherwise the
    /// passed threshold, so a threshold of 0 also falls back to BeforeCandy.
    /// </summary>
    void AllGetReward(int now = 0)
    {
        allGetReward = true;
        m_iPoint_ST = (now == 0) ? m_Result.Halloween_BeforeCandy : now;
        m_iPoint_ED = m_Result.Halloween_AfterCandy;
        m_iPoint_NOW = m_Result.Halloween_BeforeCandy;
        m_iPoint_TRG = m_Result.Halloween_AfterCandy;
        m_iPoint_FIN = m_Result.Halloween_AfterCandy;

        resultUI.HalloweenCandySliderSlash.gameObject.SetActive(false);
        resultUI.HalloweenCandySliderMax.gameObject.SetActive(false);

        resultUI.rewardIcon.gameObject.SetActive(false);
        resultUI.rewardText.text = "全ての達成報酬を受け取り済み";
        resultUI.rewardText.gameObject.SetActive(true);

        // メーター設定
        resultUI.HalloweenCandySlider.minValue = 0;
        resultUI.HalloweenCandySlider.maxValue = m_Result.Halloween_AfterCandy;
        resultUI.HalloweenCandySlider.value = m_Result.Halloween_AfterCandy;
        resultUI.HalloweenCandySliderCount.text = m_Result.Halloween_BeforeCandy.ToString();
    }

    // 経験値バー上昇アニメーション
    IEnumerator ExpUpAnim()
    {
		// The count tween always starts from m_iPoint_ST and stops at TRG capped by the slider
		// maximum, so TRG 60 with max 50 counts to 50. Both tweens last sliderSec, and the
		// coroutine waits that long instead of waiting on the tweens.
		CRISoundPlayer.Instance.PlaySe("SE_31");
		// カウントを動かす
		DOTween.To(() => m_iPoint_ST, x => resultUI.HalloweenCandySliderCount.text = x.ToString(), Mathf.Min(m_iPoint_TRG, (int)resultUI.HalloweenCandySlider.maxValue), resultUI.sliderSec);

        if (!allGetReward)
        {
            // ゲージを動かす
            DOTween.To(() => resultUI.HalloweenCandySlider.value, x => resultUI.HalloweenCandySlider.value = x, Mathf.Min(m_iPoint_TRG, (int)resultUI.HalloweenCandySlider.maxValue), resultUI.sliderSec).OnComplete(() =>
            {
                // Ending exactly at the maximum means the reward step was completed, so the sound
                // plays and getIcon appears.
                if (resultUI.HalloweenCandySlider.value == resultUI.HalloweenCandySlider.maxValue)
                {
                    CRISoundPlayer.Instance.PlaySe("SE_15");
                    resultUI.getIcon.gameObject.SetActive(true);
                }
            });
        }

        yield return new WaitForSeconds(resultUI.sliderSec);
    }

    // 始点再設定(パーツ)
    private void SetStartPos()
    {
        // Resets both parts to the start anchors that RankRewardUpAnim moves them away from and
        // back to.
        resultUI.rewardupParts.position = resultUI.rewardupStart.position;
        resultUI.rewardupBgParts.position = resultUI.rewardupBgStart.position;
    }

    // 獲得報酬表示(アニメーション)
    void RankRewardUpAnim()
    {
        // Each sequence slides its part to the end anchor, holds, then slides back, taking
        // 2×rankupInSec plus rankupStopIntervalSec. For example, 0.3 and 1.0 give 1.6 s. Only the
        // background sequence clears the flag.
        m_bSpeedClrANM = true;

        resultUI.rewardupAnimSeq = DOTween.Sequence();
        resultUI.rewardupAnimSeq
            .Append(resultUI.rewardupParts.DOMove(resultUI.rewardupEnd.position, resultUI.rankupInSec).SetEase(Ease.OutQuad))
            .AppendInterval(resultUI.rankupStopIntervalSec)
            .Append(resultUI.rewardupParts.DOMove(resultUI.rewardupStart.position, resultUI.rankupInSec).SetEase(Ease.OutQuad));

        resultUI.rewardupBgAnimSeq = DOTween.Sequence();
        resultUI.rewardupBgAnimSeq
            .Append(resultUI.rewardupBgParts.DOMove(resultUI.rewardupBgEnd.position, resultUI.rankupInSec).SetEase(Ease.OutQuad))
            .AppendInterval(resultUI.rankupStopIntervalSec)
            .Append(resultUI.rewardupBgParts.DOMove(resultUI.rewardupBgStart.position, resultUI.rankupInSec).SetEase(Ease.OutQuad))
            .AppendCallback(() => { m_bSpeedClrANM = false; });
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();


        // Resets per-show state. winner is not reset here and must already have come in through
        // SetReceivableData.
        m_Result = UserDataRepository.Instance.rankMatchResultModel;
        m_bSpeedClrANM = false;

        allGetReward = false;

        nowCount = 0;
        resultUI.pages[nowCount].SetActive(true);
        resultUI.pages[1].SetActive(false);

        // 情報をセットする
        SetInfo();
        SetStartPos();
        // SetInfo, SetStartPos and SetRewardItemInfo must all run before PageTask, which reads the
        // meter values and nextSlider.
        SetRewardItemInfo();

        StartCoroutine(PageTask());
    }

    protected override void OnHideComplete()
    {
        base.OnHideComplete();

        // Kill(false) stops both bonus sequences without jumping them to their end.
        resultUI.rewardupAnimSeq.Kill(false);
        resultUI.rewardupBgAnimSeq.Kill(false);
    }

#region IDataReceiver

    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {

        var arg = data as BattleResultHalloweenPageData;
        // Only winner is taken from the passed data.
        winner = arg.winner;
    }
#endregion
}
