/*
 * Drives the point-reward progress screen after a rank match. A slider spans the window between
 * two reward thresholds and animates from the points held before the battle toward the points held
 * after it, revealing each reward item reached, one step per press of the next button. OnShowStart
 * seeds the window with SetInfo, places the slide-in parts, optionally plays the speed-clear
 * slide-in and shows the first step. Each click advances m_iRewardCNT and calls SetRewardItem, and
 * the Home scene loads once that returns false. SetRewardItem, StartPointSlider and the tween
 * callback in ExpUpAnim share and shift the m_iPoint_ window fields.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using DG.Tweening;
using UnityEngine.SceneManagement;

public class BattleResultHomuPage : PagePresenter
{
    /// <summary>
    /// Reward names this many characters or longer get a line break before the quantity.
    /// </summary>
    const int limitLineWardNum = 10;

    [SerializeField]
    BattleResultHomuUI resultUI = default;
    [SerializeField]
    Button _next = default;

    /// <summary>
    /// Window state: ST and ED are the slider's lower and upper thresholds, NOW its start value,
    /// TRG where the tween stops and FIN the final point total; TRG is set to -1 when no reward or
    /// threshold remains.
    /// </summary>
    MultiBattleRankMatchResultModel m_Result;
    int m_iPoint_ST;
    int m_iPoint_ED;
    int m_iPoint_NOW;
    int m_iPoint_TRG;
    int m_iPoint_FIN;
    /// <summary>
    /// Index of the next reward item to show; every SetRewardItem call passes it with a postfix
    /// increment, so during the call and its tween it already holds index plus one.
    /// </summary>
    int m_iRewardCNT;
    /// <summary>
    /// Set while the speed-clear slide-in runs, so clicks are ignored until it finishes.
    /// </summary>
    bool m_bSpeedClrANM;
    bool m_bRankMAXFLG;

    void Start()
    {
        _next
            .OnClickAsObservable()
            .Subscribe(_ =>
            {
                // Blocks both the step advance and the scene change while the slide-in is playing.
                if(m_bSpeedClrANM)
                    return;

                if(!SetRewardItem(m_iRewardCNT++)) {
                    SceneManager.LoadScene(Scene.Home.ToString());
                }
            })
            .AddTo(gameObject);
    }

    /// <summary>
    /// The first step runs here; its return value is ignored, so even a false result leaves the
    /// page open until the next click.
    /// </summary>
    void Display()
    {
        SetRewardItem(m_iRewardCNT++);
    }

    void SetInfo()
    {
        m_Result = UserDataRepository.Instance.rankMatchResultModel;
        m_iRewardCNT = 0;
        m_bSpeedClrANM = false;
        m_bRankMAXFLG = false;

        // With earned rewards, the window runs from the previously held reward (or 0) to the first
        // earned item; without earned rewards it collapses to one point; with no current reward
        // everything is zeroed except FIN.
        if(m_Result.Homu_NowPointReward != null) {
            if(m_Result.Homu_RewardItems.Length > 0) {
                if(m_Result.Homu_BeforePointReward != null) {
                    m_iPoint_ST = m_Result.Homu_BeforePointReward.Point;
                } else {
                    m_iPoint_ST = 0;
                }
                m_iPoint_ED = m_Result.Homu_RewardItems[0].Point;
                m_iPoint_NOW = m_Result.Homu_BeforePoint;
                m_iPoint_TRG = m_iPoint_ED;
                m_iPoint_FIN = m_Result.Homu_AfterPoint;
            } else {
                m_iPoint_ST = m_Result.Homu_NowPointReward.Point;
                m_iPoint_ED = m_Result.Homu_NowPointReward.Point;
                m_iPoint_NOW = m_Result.Homu_BeforePoint;
                m_iPoint_TRG = m_Result.Homu_AfterPoint;
                m_iPoint_FIN = m_Result.Homu_AfterPoint;
            }
        } else {
            m_iPoint_ST = 0;
            m_iPoint_ED = 0;
            m_iPoint_NOW = 0;
            m_iPoint_TRG = 0;
            m_iPoint_FIN = m_Result.Homu_AfterPoint;
        }

        // Earned points are after minus before, for example 120 before and 150 after shows "30pt".
        resultUI.HomuGetPt.text = (m_Result.Homu_AfterPoint - m_Result.Homu_BeforePoint).ToString() + "pt";
        resultUI.HomuCurrentPt.text = "(現在:" + m_iPoint_FIN.ToString() + ")";
        resultUI.rewardIcon.gameObject.SetActive(false);
        resultUI.rewardText.gameObject.SetActive(false);
        _next.gameObject.SetActive(false);
    }

    /// <summary>
    /// Checks run in order: no earned items, the end marker TRG &lt; 0, items exhausted, item
    /// already at the window start, otherwise animate toward the item; true keeps the page open and
    /// false lets the click go Home.
    /// </summary>
    bool SetRewardItem(int iIDX)
    {
        // No items were earned: without a next threshold the max-rank state is shown, otherwise
        // one plain slider runs.
        if(m_Result.Homu_RewardItems.Length <= 0) {
            if(m_Result.Homu_NextPointReward == null) {
                SetRewardItem_MaxRank();
                return false;
            }
            return SetRewardItem_NoReward();
        }

        // The first visit after TRG becomes -1 shows the max-rank state and returns true; the next
        // visit returns false so the page leaves.
        if(m_iPoint_TRG < 0) {
            if(m_bRankMAXFLG)
                return false;

            SetRewardItem_MaxRank();
            m_bRankMAXFLG = true;
            return true;
        }

        // After the last item, leftover points above the window start get one more slider with the
        // reward hidden.
        if(m_Result.Homu_RewardItems.Length <= iIDX) {
            if(m_iPoint_FIN > m_iPoint_ST) {
                SetRewardItem_StartSliderFraction();
                return true;
            }
            _next.gameObject.SetActive(true);
            return false;
        }

        // An item whose threshold equals the window start is shown at once without animation, and
        // the window moves on to the next item or the next threshold.
        if(m_Result.Homu_RewardItems[iIDX].Point == m_iPoint_ST) {
            SetRewardItemINFO(iIDX, true);
            if(m_Result.Homu_RewardItems.Length > iIDX + 1) {
                m_iPoint_ED = m_Result.Homu_RewardItems[iIDX + 1].Point;
                m_iPoint_TRG = m_iPoint_ED;
            } else if(m_Result.Homu_NextPointReward != null) {
                m_iPoint_ED = m_Result.Homu_NextPointReward.Point;
                m_iPoint_TRG = m_Result.Homu_AfterPoint;
            } else {
                m_iPoint_TRG = -1;
            }
            _next.gameObject.SetActive(true);
            return true;
        }

        // Otherwise the item is filled in hidden and revealed by the tween callback when the
        // slider reaches it.
        SetRewardItem_StartSlider(iIDX);
        return true;
    }

    void SetRewardItem_MaxRank()
    {
        resultUI.rewardIcon.gameObject.SetActive(false);
        resultUI.rewardText.text = "全ての達成報酬を受け取り済み";
        resultUI.rewardText.gameObject.SetActive(true);
        resultUI.HomuPtSliderCount.text = m_Result.Homu_AfterPoint.ToString();
        resultUI.HomuPtSliderMax.text = "-";
        resultUI.HomuPtSlider.minValue = 0f;
        resultUI.HomuPtSlider.maxValue = 0f;
        _next.gameObject.SetActive(true);
    }

    /// <summary>
    /// Display calls this with m_iRewardCNT already 1, so it runs; the first click makes it 2 and
    /// it returns false.
    /// </summary>
    bool SetRewardItem_NoReward()
    {
        if(m_iRewardCNT > 1)
            return false;

        if(m_Result.Homu_NowPointReward != null) {
            m_iPoint_ST = m_Result.Homu_NowPointReward.Point;
        } else {
            m_iPoint_ST = 0;
        }
        m_iPoint_ED = m_Result.Homu_NextPointReward.Point;
        m_iPoint_NOW = m_Result.Homu_BeforePoint;
        m_iPoint_TRG = m_Result.Homu_AfterPoint;
        m_iPoint_FIN = m_Result.Homu_AfterPoint;
        StartPointSlider();
        return true;
    }

    void SetRewardItem_StartSlider(int iIDX)
    {
        SetRewardItemINFO(iIDX, false);
        StartPointSlider();
    }

    /// <summary>
    /// Slider for the remainder after the last item, with no reward shown.
    /// </summary>
    void SetRewardItem_StartSliderFraction()
    {
        resultUI.rewardIcon.gameObject.SetActive(false);
        resultUI.rewardText.gameObject.SetActive(false);
        StartPointSlider();
    }

    void SetRewardItemINFO(int iIDX, bool bDspON = true)
    {
        int itemType = m_Result.Homu_RewardItems[iIDX].ItemType;
        int itemId = m_Result.Homu_RewardItems[iIDX].ItemId;
        int itemNum = m_Result.Homu_RewardItems[iIDX].ItemNum;
        AssetLoader.Instance.SetTextureAsObservable(resultUI.rewardIcon, itemType, itemId, ImageSize.UnSpecified)
            .Subscribe();

        resultUI.rewardText.text = m_Result.Homu_RewardItems[iIDX].ItemName;
        if(limitLineWardNum <= resultUI.rewardText.text.Length) {
            resultUI.rewardText.text += "\n";
        }
        resultUI.rewardText.text += "\u3000×" + itemNum.ToString();

        resultUI.rewardIcon.gameObject.SetActive(bDspON);
        resultUI.rewardText.gameObject.SetActive(bDspON);
    }

    /// <summary>
    /// Count texts are relative to ST, for example ST 100, ED 200 and NOW 130 shows 30 of 100.
    /// </summary>
    void StartPointSlider()
    {
        resultUI.HomuPtSlider.minValue = m_iPoint_ST;
        resultUI.HomuPtSlider.maxValue = m_iPoint_ED;
        resultUI.HomuPtSlider.value = m_iPoint_NOW;
        resultUI.HomuPtSliderCount.text = (m_iPoint_NOW - m_iPoint_ST).ToString();
        resultUI.HomuPtSliderMax.text = (m_iPoint_ED - m_iPoint_ST).ToString();
        _next.gameObject.SetActive(false);

        // An empty range or a value already at the target cannot animate, so the next button
        // appears at once.
        if(resultUI.HomuPtSlider.minValue >= resultUI.HomuPtSlider.maxValue) {
            _next.gameObject.SetActive(true);
            return;
        }

        if(resultUI.HomuPtSlider.value == m_iPoint_TRG) {
            _next.gameObject.SetActive(true);
            return;
        }

        StartCoroutine(PageAnimation());
    }

    IEnumerator PageAnimation()
    {
        yield return ExpUpAnim();
    }

    IEnumerator ExpUpAnim()
    {
        SingletonMonoBehaviour<Assets.CRISoundPlayer>.Instance.PlaySe("SE_31");

        // The text and slider tweens run side by side for sliderSec and are capped at the slider
        // maximum, so a target of 250 with a maximum of 200 stops at 200.
        DOTween.To(() => m_iPoint_NOW, x => resultUI.HomuPtSliderCount.text = (x - m_iPoint_ST).ToString(), Mathf.Min(m_iPoint_TRG, (int)resultUI.HomuPtSlider.maxValue), resultUI.sliderSec);

        DOTween.To(() => resultUI.HomuPtSlider.value, x => resultUI.HomuPtSlider.value = x, (float)Mathf.Min(m_iPoint_TRG, (int)resultUI.HomuPtSlider.maxValue), resultUI.sliderSec)
            .OnComplete(() =>
            {
                // The reward is revealed only when the tween aimed at the threshold itself, not at
                // leftover points.
                if(m_iPoint_TRG == m_iPoint_ED) {
                    resultUI.rewardIcon.gameObject.SetActive(true);
                    resultUI.rewardText.gameObject.SetActive(true);
                }

                // m_iRewardCNT already points past the item just shown, so this reads the
                // following item's threshold.
                if(m_Result.Homu_RewardItems.Length > m_iRewardCNT) {
                    m_iPoint_ST = m_iPoint_ED;
                    m_iPoint_ED = m_Result.Homu_RewardItems[m_iRewardCNT].Point;
                    m_iPoint_TRG = m_iPoint_ED;
                } else if(m_Result.Homu_NextPointReward != null) {
                    m_iPoint_ST = m_iPoint_ED;
                    m_iPoint_ED = m_Result.Homu_NextPointReward.Point;
                    m_iPoint_TRG = m_Result.Homu_AfterPoint;
                } else {
                    m_iPoint_TRG = -1;
                }
                m_iPoint_NOW = m_iPoint_ST;
                _next.gameObject.SetActive(true);
            });

        // Keeps the coroutine alive as long as the tweens.
        yield return new WaitForSeconds(resultUI.sliderSec);
    }

    void SetStartPos()
    {
        resultUI.rewardupParts.position = resultUI.rewardupStart.position;
        resultUI.rewardupBgParts.position = resultUI.rewardupBgStart.position;
    }

    /// <summary>
    /// Slides the parts and their background in, holds, then slides them back; the background
    /// sequence clears the click lock at its end.
    /// </summary>
    void RankRewardUpAnim()
    {
        m_bSpeedClrANM = true;

        resultUI.rewardupAnimSeq = DOTween.Sequence();
        resultUI.rewardupAnimSeq
            .Append(resultUI.rewardupParts.DOMove(resultUI.rewardupEnd.position, resultUI.rankupInSec).SetEase(Ease.OutCirc))
            .AppendInterval(resultUI.rankupStopIntervalSec)
            .Append(resultUI.rewardupParts.DOMove(resultUI.rewardupStart.position, resultUI.rankupInSec).SetEase(Ease.OutCirc));

        resultUI.rewardupBgAnimSeq = DOTween.Sequence();
        resultUI.rewardupBgAnimSeq
            .Append(resultUI.rewardupBgParts.DOMove(resultUI.rewardupBgEnd.position, resultUI.rankupInSec).SetEase(Ease.OutCirc))
            .AppendInterval(resultUI.rankupStopIntervalSec)
            .Append(resultUI.rewardupBgParts.DOMove(resultUI.rewardupBgStart.position, resultUI.rankupInSec).SetEase(Ease.OutCirc))
            .AppendCallback(() =>
            {
                m_bSpeedClrANM = false;
            });
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();
        SetInfo();
        SetStartPos();
        if(m_Result.Homu_IsSpeedClear == 1) {
            RankRewardUpAnim();
        }
        Display();
    }

    protected override void OnHideComplete()
    {
        base.OnHideComplete();
        // Stops both slide-in sequences so they do not run after the page is hidden.
        resultUI.rewardupAnimSeq.Kill();
        resultUI.rewardupBgAnimSeq.Kill();
    }
}
