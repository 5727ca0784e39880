/*
 * Shows the story battle result: quest name, first clear reward, level and an experience bar. The
 * page runs in two passes keyed on alreadyLevelup. On the first pass the panels slide in and the
 * bar and counter tween from the old experience toward the next-level total; if the level rose,
 * the level-up page opens when the tween finishes, and otherwise the next button appears. When
 * alreadyLevelup arrives true, the after-battle values are shown at once and the next button
 * leaves the result flow.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UniRx;
using System;
using System.Collections;

/// <summary>
/// Carries the win flag and whether the level-up page has already been shown.
/// </summary>
public class BattleResultStoryPageData : ReceivableDataBase
{
	public bool winner;
	public bool alreadyLevelup;
}

public class BattleResultStoryPage : PagePresenter, IDataReceiver
{
	// Constants 

	// Serialize fields
	[SerializeField]
	private Button _next;

	[SerializeField]
	private BattleResultStoryUI resultUI;

	// Public fields

	// Private fields
	private bool winner;
	private bool alreadyLevelup;
	private int beforeExp;
	private int afterExp;
	/// <summary>
	/// Reward names at least this many characters long get a line break before the count.
	/// </summary>
	private const int limitLineWardNum = 10;

	void IDataReceiver.SetReceivableData(ReceivableDataBase data)
	{
		winner = (data as BattleResultStoryPageData).winner;
		alreadyLevelup = (data as BattleResultStoryPageData).alreadyLevelup;
	}

	/// <summary>
	/// Called on the frame when a script is enabled just before any of the Update methods is called the first time.
	/// </summary>
	private void Start()
	{
		SetNextButton();
		// On the return pass the panels are not moved back to their start anchors.
		if (alreadyLevelup == false)
		{
			SetStartPos();
		}
	}

	// 「次へ」ボタン処理
	private void SetNextButton()
	{
		_next.OnClickAsObservable().Subscribe(_ =>
		{
			NextButtonOnClick();
		}).AddTo(gameObject);
	}

	private void NextButtonOnClick()
	{
		// After the level-up step, a win loads Adventure and a loss loads Home.
		if (alreadyLevelup == false)
		{
			SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.BattleResultLevelup, false, new BattleResultLevelupPageData() { winner = winner });
		}
		else
		{
			SceneManager.LoadScene(winner ? Scene.Adventure.ToString() : Scene.Home.ToString());
		}
	}

	// Public methods

	// Private methods
	private void Display()
	{
		// On the first pass the next button stays hidden until the experience tween or the
		// no-level-up check below reveals it.
		_next.gameObject.SetActive(alreadyLevelup);
		var questModel = UserDataRepository.Instance.playingQuest != null? UserDataRepository.Instance.playingQuest.GetQuestMaster() : null;
		var partnerQuestModel = UserDataRepository.Instance.playingPartnerQuest != null? UserDataRepository.Instance.playingPartnerQuest.GetQuestMaster() : null;
		var resultModel = UserDataRepository.Instance.storyBattleResult;

		SetInfo(questModel, partnerQuestModel, resultModel);
		if (alreadyLevelup == false)
		{
			StartCoroutine(PageAnimation());

			// With no result or no level rise, the level-up step is marked done, so the next
			// button and the tween completion both skip the level-up page.
			if (resultModel == null || resultModel.Result.AfterLevel <= resultModel.Result.BeforeLevel)
			{
				alreadyLevelup = true;
				_next.gameObject.SetActive(true);
			}
		}
	}

	private void SetInfo(MasterQuestModel questModel, MasterPartnerQuestModel partnerQuestModel, UserStoryBattleResultModel battleResultModel)
	{
		if (questModel == null && partnerQuestModel == null)
		{
			return;
		}
		resultUI.questName.text = questModel != null ? questModel.Name : partnerQuestModel.Name;
		if (battleResultModel == null)
		{
			return;
		}
		// 報酬アイテム
		if (battleResultModel.Result.ClearReward != null && 0 < battleResultModel.Result.ClearReward.Length)
		{
			// Only the first clear reward is shown.
			var reward = battleResultModel.Result.ClearReward[0];
			SetRewardItem(reward);
		}
		else
		{
			resultUI.rewardName.gameObject.SetActive(false);
			resultUI.rewardIcon.gameObject.SetActive(false);
			resultUI.rewardComments.gameObject.SetActive(false);
			resultUI.rewardAlready.gameObject.SetActive(true);
		}

		// The level shown is the before-battle level on the first pass and the after-battle level
		// on the return pass.
		int lv = alreadyLevelup ? battleResultModel.Result.AfterLevel : battleResultModel.Result.BeforeLevel;
		resultUI.level.text = lv.ToString();
		MasterUserLevelModel nextLvMaster = null; 
		// Entry lv of MasterUserLevels is used as the next level's data. At or past the end of the
		// table it stays null, the max shows a dash, and the slider max becomes 0, which makes
		// ExpUpAnim skip.
		if (lv < SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterUserLevels.Length)
		{
			nextLvMaster = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterUserLevels[lv];
		}
		int nextLvNeedExp = nextLvMaster != null? nextLvMaster.TotalExp : 0;
		beforeExp = battleResultModel.Result.BeforeExp;
		// Clamps the target to the next level's total so the bar stops at full; BeforeExp 80,
		// AfterExp 150 and a total of 100 give afterExp 100.
		afterExp = Mathf.Min(battleResultModel.Result.AfterExp, nextLvNeedExp);

		resultUI.levelExpSliderMax.text = nextLvMaster != null? nextLvNeedExp.ToString() : "-";
		resultUI.expSlider.minValue = nextLvMaster != null? nextLvMaster.GetMinExp() : 0;

		resultUI.expSlider.maxValue = nextLvNeedExp;
		resultUI.expSlider.value = (alreadyLevelup == false) ? beforeExp : afterExp;
		resultUI.levelExpSliderCount.text = (alreadyLevelup == false) ? beforeExp.ToString() : afterExp.ToString();
	}

	private void SetRewardItem(UserRewardItem rewardItem)
	{
		resultUI.rewardName.text = rewardItem.ItemName;
		if (limitLineWardNum <= rewardItem.ItemName.Length)
		{
			resultUI.rewardName.text += "\n";
		}
		resultUI.rewardName.text += "\u3000×" + rewardItem.ItemNum.ToString();

		AssetLoader.Instance.SetTextureAsObservable(resultUI.rewardIcon, rewardItem.ItemType, rewardItem.ItemId, ImageSize.UnSpecified).Subscribe();
	}

	private void SetStartPos()
	{
		resultUI.resultTopParts.position = resultUI.resultTopStart.position;
		resultUI.resultTopBgParts.position = resultUI.resultTopBgStart.position;
	}

	private IEnumerator PageAnimation()
	{
		// The experience tween starts only after the slide-in wait ends.
		yield return ResultInAnim();
		yield return ExpUpAnim();
	}

	private IEnumerator ResultInAnim()
	{
		//リザルトINアニメ
		resultUI.resultTopParts.DOMove(resultUI.resultTopEnd.position, resultUI.resultTopInSec).SetEase(Ease.OutCirc);
		resultUI.resultTopBgParts.DOMove(resultUI.resultTopBgEnd.position, resultUI.resultTopInSec).SetEase(Ease.OutCirc);
		yield return new WaitForSeconds(resultUI.resultTopInSec);
	}

	private IEnumerator ExpUpAnim()
	{
		// With nothing to animate, the next button is shown at once.
		if (beforeExp >= afterExp || resultUI.expSlider.maxValue == 0)
		{
			_next.gameObject.SetActive(true);
			yield break;
		}
		SingletonMonoBehaviour<Assets.CRISoundPlayer>.Instance.PlaySe("SE_31");
		// OnComplete opens the level-up page only on a first pass with a level rise, since Display
		// sets alreadyLevelup when the level did not rise.
		DOTween.To(() => resultUI.expSlider.value,//開始時の値
			x => resultUI.expSlider.value = x,//slider.valueに代入する値
			Mathf.Min(afterExp, (int)resultUI.expSlider.maxValue),
			resultUI.sliderSec)//アニメの時間
			.OnComplete(() =>
			{
				//レベルアップ演出へ
				if (alreadyLevelup == false)
				{
					SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.BattleResultLevelup, false, new BattleResultLevelupPageData() { winner = winner });
				}

			});//終了時に実行したいメソッドを指定

		//数字の方
		DOTween.To(() => beforeExp,//開始時の値
			x => resultUI.levelExpSliderCount.text = x.ToString(),
			Mathf.Min(afterExp, (int)resultUI.expSlider.maxValue),
			resultUI.sliderSec);//アニメの時間
		// The counter tween runs alongside the slider with the same duration but starts from
		// beforeExp, not from the slider value; this wait covers both.
		yield return new WaitForSeconds(resultUI.sliderSec);

	}

	/// <summary>
	/// Called when this instance page is shown.
	/// </summary>
	protected override void OnShowStart()
	{
		base.OnShowStart();
		Display();
	}
}
