/*
 * Shows a ranked-match result page with the points gained, a slider toward the next point reward,
 * a slider toward the next rank (or the god-rank standing), and the reward item. SetReceivableData
 * stores the winner and alreadyRankup flags, and OnShowStart calls Display, which fills the UI
 * through SetInfo. On the first pass (alreadyRankup false), Display also runs PageAnimation, which
 * plays the sliders and then reveals the Next button. Each Next click steps pointRewardIndex
 * through the earned reward items, then opens the rank-up page or the multi result page, depending
 * on the flag that Display left.
 */
using Assets;
using CommonDefinition;
using CommonScript;
using DG.Tweening;
using UniRx;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BattleResultRankmatchPage : PagePresenter, IDataReceiver
{
	[SerializeField]
	private Button _next;

	/// <summary>
	/// UI parts
	/// </summary>
	[SerializeField]
	private BattleResultRankmatchUI resultUI;

	/// <summary>
	/// Whether the player won the battle
	/// </summary>
	private bool winner;

	/// <summary>
	/// Whether the rank up has already been shown
	/// </summary>
	private bool alreadyRankup;

	// point
	private int beforeRankupPt;
	/// <summary>
	/// Points before and after the battle, set by SetInfo; the animations tween from the first
	/// value toward the second.
	/// </summary>
	private int afterRankupPt;

	/// <summary>
	/// count for reward item of point
	/// </summary>
	private int pointRewardIndex;

	/// <summary>
	/// Long reward name wrap
	/// </summary>
	private const int limitLineWardNum = 10;

	private void Start()
	{
		// Without the button there is nothing to subscribe to, so the click handling is not set
		// up.
		if (_next == null)
		{
			Debug.LogError("_next == null");
			return;
		}
		SetNextButton();
	}

	private void SetNextButton()
	{
		MultiBattleRankMatchResultModel rankMatchResultModel = SingletonMonoBehaviour<UserDataRepository>.Instance.rankMatchResultModel;

		// The handler reads the result model captured here when Start runs, not when the click
		// happens.
		_next.OnClickAsObservable().Subscribe(_ =>
		{
		// The increment comes first: item 0 is shown when the page opens, so the first click moves
		// to item 1.
		pointRewardIndex++;
		if (rankMatchResultModel.PointRewardItems != null && pointRewardIndex < rankMatchResultModel.PointRewardItems.Length)
		{
			SetRewardItem(rankMatchResultModel.PointRewardItems[pointRewardIndex]);
			StartCoroutine(RankmatchRewardAnim());
			return;
		}

		// Display has already turned alreadyRankup into 'no rank up happened', so false here means
		// a rank up is still to be shown.
		if(!alreadyRankup)
		{
			SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.BattleResultRankup, false, new BattleResultRankupPageData
			{
				winner = winner
			});
		}else
		{
			SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.BattleResultMulti, false, new BattleResultMultiPageData
			{
				alreadyLevelup = false,
				winner = winner
			});
		}
		}).AddTo(gameObject);

	}

	private void Display()
	{
		// On the first pass the button stays hidden until PageAnimation finishes and turns it on.
		_next.gameObject.SetActive(alreadyRankup);

		// rankmatch
		MultiBattleRankMatchResultModel rankMatchResultModel = SingletonMonoBehaviour<UserDataRepository>.Instance.rankMatchResultModel;
		// rankmatch point reward
		MasterRankMatchPointRewardModel[] pointRewardModel = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterRankMatchPointRewards;
		SetInfo(rankMatchResultModel, pointRewardModel);

		// Play the animation only when the rank up has not been shown yet;
		// after a rank up the values are displayed immediately.
		if (!alreadyRankup)
		{
			StartCoroutine(PageAnimation());
			// The flag is set after the coroutine starts. Without a rank change it becomes true,
			// so Next goes straight to the multi result page.
			alreadyRankup = !IsRankup(rankMatchResultModel);
		}
	}

	private bool IsRankup(MultiBattleRankMatchResultModel rankMatchResultModel)
	{
		if (rankMatchResultModel.IsGodRank(false))
		{
			// A smaller god-rank number counts as a rank up. In any other rank, a change in either
			// Rank or Title counts.
			if (rankMatchResultModel.AfterGodRank < rankMatchResultModel.BeforeGodRank)
			{
				return true;
			}

			return false;
		}
		else
		{
			if (rankMatchResultModel.BeforeMultiData.Rank != rankMatchResultModel.AfterMultiData.Rank)
			{
				return true;
			}

			if (rankMatchResultModel.BeforeMultiData.Title != rankMatchResultModel.AfterMultiData.Title)
			{
				return true;
			}

			return false;
		}
	}

	private void SetInfo(MultiBattleRankMatchResultModel rankMatchResultModel, MasterRankMatchPointRewardModel[] pointRewardModel)
	{
		beforeRankupPt = rankMatchResultModel.BeforeMultiData.Point;
		afterRankupPt = rankMatchResultModel.AfterMultiData.Point;
		// Before the rank up is shown, the sliders start at the old points so they can animate.
		// Afterwards they start at the new points.
		int startPoint = alreadyRankup ? afterRankupPt : beforeRankupPt;

		// This time momentum
		resultUI.rankmatchPt.text = (afterRankupPt - beforeRankupPt) + "pt";
		// now current status
		SetRankmatchCurrentPtText(startPoint);
		// rankmatch item slider
		SetRankMatchSlider(pointRewardModel, startPoint);
		// rank up slider
		SetRankupSlider(rankMatchResultModel, startPoint);

		// ランク表示
		string title = alreadyRankup ? rankMatchResultModel.AfterMultiData.Title : rankMatchResultModel.BeforeMultiData.Title;
		string rank = alreadyRankup ? rankMatchResultModel.AfterMultiData.Rank : rankMatchResultModel.BeforeMultiData.Rank;
		// GOD uses an icon without a rank suffix. Any other title is joined with its rank, e.g.
		// title T and rank R give Rank/T_R.png.
		string path = title.Equals("GOD") ? "Rank/" + title + ".png" : "Rank/" + title + "_" + rank + ".png";
		SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(path, ImageSize.UnSpecified, resultUI.rankIcon).Subscribe();
		if (rankMatchResultModel.IsGodRank(alreadyRankup))
		{
			resultUI.godRankNum.Clear();
			resultUI.godRankNum.Draw(alreadyRankup ? rankMatchResultModel.AfterGodRank : rankMatchResultModel.BeforeGodRank);
		}

		// rankmatch reward
		SetRankmatchReward(rankMatchResultModel.PointRewardItems, rankMatchResultModel.NextPointRewardItem);
	}

	// rankmatch item slider
	private void SetRankMatchSlider(MasterRankMatchPointRewardModel[] pointRewardModel, int startPoint)
	{
		resultUI.rankmatchPtSliderCount.text = startPoint.ToString();
		resultUI.rankmatchPtSlider.value = startPoint;

		MasterRankMatchPointRewardModel nextModel = null;
		MasterRankMatchPointRewardModel beforeModel = null;
		// Count of rewards passed, to find the reward for the current index
		int nextCount = pointRewardIndex - 1;
		//  Once beyond to the next, get the previous
		for (int i = 0; i < pointRewardModel.Length; i++)
		{
			// Only thresholds above startPoint count. nextCount rises each time a larger one is
			// found, so pointRewardIndex picks the first, second and so on upcoming reward.
			// Example: points 100, 200, 300 with start 150 and index 0 give range 100 to 200; with
			// index 1 they give 200 to 300.
			if(startPoint < pointRewardModel[i].Point)
			{
				if(nextModel == null)
				{
					nextModel = pointRewardModel[i];
					nextCount++;
				}else if(nextModel.Point < pointRewardModel[i].Point)
				{
					nextModel = pointRewardModel[i];
					nextCount++;
				}

				if (nextCount == pointRewardIndex)
				{
					if (1 <= i)
					{
						// The lower bound is the entry just before the match in array order; at
						// index 0 it stays null and the minimum becomes 0.
						beforeModel = pointRewardModel[i - 1];
					}
					break;
				}
			}
		}
		resultUI.rankmatchPtSliderMax.text = nextModel != null ? nextModel.Point.ToString() : "-";
		resultUI.rankmatchPtSlider.minValue = beforeModel != null ? beforeModel.Point : 0;
		resultUI.rankmatchPtSlider.maxValue = nextModel != null ? nextModel.Point : 0;

		// No threshold above startPoint means no further reward, so the text shows the final
		// points. The maximum of 0 also makes RankmatchSliderAnim skip.
		if (nextModel == null)
		{
			resultUI.rankmatchPtSliderCount.text = afterRankupPt.ToString();
			SetRankmatchCurrentPtText(afterRankupPt);
		}
	}

	// rank up slider
	private void SetRankupSlider(MultiBattleRankMatchResultModel rankMatchResultModel, int startPoint)
	{
		// slider display
		string title = alreadyRankup ? rankMatchResultModel.AfterMultiData.Title : rankMatchResultModel.BeforeMultiData.Title;
		bool godRank = title.Equals("GOD");
		SetDispRankupSlider(godRank);

		if (godRank)
		{
			// In god rank the bar is zeroed so that RankupSliderAnim, which checks for a maximum
			// of 0, skips it.
			resultUI.godRankPtCount.text = rankMatchResultModel.PrevRankPoint == 0 ? "-" : rankMatchResultModel.PrevRankPoint.ToString();
			resultUI.rankupPtSlider.value = 0;
			resultUI.rankupPtSlider.minValue = 0;
			resultUI.rankupPtSlider.maxValue = 0;
			return;
		}

		// regular match info
		int eventId = SingletonMonoBehaviour<UserDataRepository>.Instance.multiBattleHomeModel.Schedule.FirstOrDefault(x => x.EventType == 1).EventId;
		MasterRankMatchRankModel[] rankMatchRankMaster = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterRankMatchRanks.Where(x => x.EventId == eventId).ToArray();

		int nextRankPt = rankMatchResultModel.NextRankPoint;
		int startRankPt = rankMatchResultModel.StartRankPoint;
		// before the rank up is shown, use the range of the previous rank
		if(!alreadyRankup)
		{
			// next, start to existing point
			MasterRankMatchRankModel before = rankMatchRankMaster.FirstOrDefault(x => x.Title.Equals(rankMatchResultModel.BeforeMultiData.Title) && x.Rank.Equals(rankMatchResultModel.BeforeMultiData.Rank));
			MasterRankMatchRankModel after = rankMatchRankMaster.FirstOrDefault(x => x.Title.Equals(rankMatchResultModel.AfterMultiData.Title) && x.Rank.Equals(rankMatchResultModel.AfterMultiData.Rank));
			// When the battle moved the player to another Hierarchy, the bar keeps the old rank's
			// range: from the before rank's master Point up to StartRankPoint.
			if (before.Hierarchy != after.Hierarchy)
			{
				nextRankPt = startRankPt;
				startRankPt = before.Point;
			}
		}

		resultUI.rankupPtSliderMax.text = nextRankPt.ToString();
		resultUI.rankupPtSliderCount.text = startPoint.ToString();
		resultUI.rankupPtSlider.minValue = startRankPt;
		resultUI.rankupPtSlider.maxValue = nextRankPt;
		resultUI.rankupPtSlider.value = startPoint;
	}

	//God rank while switching
	private void SetDispRankupSlider(bool godRank)
	{
		resultUI.godRankPtCount.gameObject.SetActive(godRank);
		resultUI.godRankText.gameObject.SetActive(godRank);
		resultUI.rankupText.gameObject.SetActive(!godRank);
		resultUI.rankupPtSliderCount.gameObject.SetActive(!godRank);
		resultUI.rankupPtSliderMax.gameObject.SetActive(!godRank);
		resultUI.rankupPtSliderSlash.gameObject.SetActive(!godRank);
	}

	private void SetRankmatchCurrentPtText(int point)
	{
		resultUI.rankmatchCurrentPt.text = "(現在:" + point + "pt)";
	}

	// reward item
	private void SetRankmatchReward(UserRewardItem[] getRewardItems, UserRewardItem nextRewardItem)
	{
		// Before the animation, the earned reward at the current index is shown. Otherwise the
		// next reward is shown, or the already-got state if there is none.
		if (!alreadyRankup && getRewardItems != null && pointRewardIndex < getRewardItems.Length)
		{
			//アニメ前なので
			UserRewardItem getRewardItem = getRewardItems[pointRewardIndex];

			SetRewardItem(getRewardItem);
		}
		else
		{
			if (nextRewardItem == null)
			{
				resultUI.rewardAlreadyGet.gameObject.SetActive(true);

				resultUI.rewardIcon.gameObject.SetActive(false);
				resultUI.rewardName.gameObject.SetActive(false);
				resultUI.getIcon.gameObject.SetActive(false);
			}
			else
			{
				SetRewardItem(nextRewardItem);
			}
		}
	}

	// item reward info (image, name)
	private void SetRewardItem(UserRewardItem rewardItem)
	{
		resultUI.rewardName.text = rewardItem.ItemName;
		// long word line wrap
		if (limitLineWardNum <= rewardItem.ItemName.Length)
		{
			resultUI.rewardName.text = resultUI.rewardName.text + "\n";
		}
		resultUI.rewardName.text += "　×" + rewardItem.ItemNum;
		// 画像
		SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(resultUI.rewardIcon, rewardItem.ItemType, rewardItem.ItemId, ImageSize.UnSpecified).Subscribe();
	}


	// anim

	// All pages enter animation
	private IEnumerator PageAnimation()
	{
		//  Rank point slider animation
		yield return RankmatchSliderAnim();

		//  Rank match reward animation
		if(IsGetRankmatchReward(pointRewardIndex))
		{
			yield return RankmatchRewardAnim();
		}

		//  Rank up point slider animation
		yield return RankupSliderAnim();

		//  Display NEXT button after animation
		_next.gameObject.SetActive(true);
	}

	// Rank point slider animation
	private IEnumerator RankmatchSliderAnim()
	{
		// Skipped when no points were gained or the slider has no range.
		if (beforeRankupPt >= afterRankupPt || resultUI.rankmatchPtSlider.maxValue == 0)
		{
			yield break;
		}

		SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlaySe(CRISEInfo.SEType.SE_31.ToString());
		// Both tweens end at the after points, capped at the slider maximum, so the number stops
		// where the bar ends. E.g. 150 to 250 with a maximum of 200 stops at 200.
		DOTween.To(
			() => { return resultUI.rankmatchPtSlider.value; },
			x =>
			{
				resultUI.rankmatchPtSlider.value = x;
			}, Mathf.Min(afterRankupPt, (int)resultUI.rankmatchPtSlider.maxValue), resultUI.sliderSec
		);

		// This tween counts an int up from beforeRankupPt rather than from the slider value, so
		// the text starts at the pre-battle points.
		DOTween.To(
			() => { return beforeRankupPt; },
			x =>
			{
				resultUI.rankmatchPtSliderCount.text = x.ToString();
				SetRankmatchCurrentPtText(x);
			}, Mathf.Min(afterRankupPt, (int)resultUI.rankmatchPtSlider.maxValue), resultUI.sliderSec
		);

		//  wait for slider anim
		yield return new WaitForSeconds(resultUI.sliderSec);
	}

	//  Whether you can receive a reward
	private bool IsGetRankmatchReward(int rewardIndex)
	{
		//  If you reach the next reward, play the reward animation
		MultiBattleRankMatchResultModel rankMatchResultModel = SingletonMonoBehaviour<UserDataRepository>.Instance.rankMatchResultModel;
		if (rankMatchResultModel.PointRewardItems != null && rewardIndex < rankMatchResultModel.PointRewardItems.Length)
		{
			return true;
		}

		return false;
	}

	// Rank match reward animation
	private IEnumerator RankmatchRewardAnim()
	{
		yield break;
	}

	// Rank up point slider animation
	private IEnumerator RankupSliderAnim()
	{
		//If the rank is not increased or God Rank
		if (beforeRankupPt >= afterRankupPt || resultUI.rankupPtSlider.maxValue == 0)
		{
			yield break;
		}

		SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlaySe(CRISEInfo.SEType.SE_31.ToString());
		DOTween.To(
			() => { return resultUI.rankupPtSlider.value; },
			x =>
			{
				resultUI.rankupPtSlider.value = x;
			}, Mathf.Min(afterRankupPt, (int)resultUI.rankupPtSlider.maxValue), resultUI.sliderSec
		);

		DOTween.To(
			() => { return beforeRankupPt; },
			x =>
			{
				resultUI.rankupPtSliderCount.text = x.ToString();
			}, Mathf.Min(afterRankupPt, (int)resultUI.rankupPtSlider.maxValue), resultUI.sliderSec
		);

		// wait for slider animation
		yield return new WaitForSeconds(resultUI.sliderSec);
	}

	protected override void OnShowStart()
	{
		base.OnShowStart();
		// Display runs on every show and uses the flags that SetReceivableData stored.
		Display();
	}


	void IDataReceiver.SetReceivableData(ReceivableDataBase data)
	{
		// Display reads both flags, so they must be set before the page is shown.
		winner = (data as BattleResultRankmatchPageData).winner;
		alreadyRankup = (data as BattleResultRankmatchPageData).alreadyRankup;
	}
}
