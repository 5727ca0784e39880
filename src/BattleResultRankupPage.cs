/*
 * Shows the rank-up screen after a rank match. It reads the stored rank-match result, plays a
 * sound and a voice, loads the new rank icon, and writes a hint naming the next reward threshold.
 * Reward tiers come from master tables filtered by the event ID of the first schedule entry with
 * EventType 1, and each lookup helper fetches these again. God ranks use ranking tiers and other
 * ranks use hierarchy tiers; in both, a lower tier index counts as a better reward. A background
 * pulse loops on every show, and a banner slides in only when the tier index improved.
 */
using DG.Tweening;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Receives the win flag from the previous page and passes it on when the player moves to the
/// rank-match result page.
/// </summary>
public class BattleResultRankupPage : PagePresenter, IDataReceiver
{
	// Constants 

	// Serialize fields
	[SerializeField]
	private Button _next;

	[SerializeField]
	private BattleResultRankupUI resultUI;

	// Public fields

	// Private fields
	private bool winner;

	/// <summary>
	/// Called on the frame when a script is enabled just before any of the Update methods is called the first time.
	/// </summary>
	private void Start()
	{
		SetNextButton();
		// Parks the banner and its background at their start anchors so RankRewardUpAnim slides
		// them out from there and back again.
		SetStartPos();
	}

	// 「次へ」ボタン処理
	private void SetNextButton()
	{
		_next.OnClickAsObservable().Subscribe(_ =>
		{
			// Forwards the win flag received in SetReceivableData, with alreadyRankup set to true.
			SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.BattleResultRankmatch, false, new BattleResultRankmatchPageData() { winner = winner, alreadyRankup = true });
		}).AddTo(gameObject);
	}

	// Public methods

	// Private methods
	private void Display()
	{
		SingletonMonoBehaviour<Assets.CRISoundPlayer>.Instance.PlaySe("SE_15");
		// The result comes from the repository rather than from page data; only the win flag
		// arrives through SetReceivableData.
		var data = UserDataRepository.Instance.rankMatchResultModel;
		SetInfo(data);
		PageAnimation();
		// The banner plays only when the tier index dropped, for example from tier 2 before the
		// match to tier 1 after it.
		if (IsRankRewardUp(data))
		{
			RankRewardUpAnim();
		}
	}
	private void SetStartPos()
	{
		resultUI.rewardupParts.position = resultUI.rewardupStart.position;
		resultUI.rewardupBgParts.position = resultUI.rewardupBgStart.position;
	}

	private void SetInfo(MultiBattleRankMatchResultModel rankMatchResultModel)
	{
		var voicePath = SingletonMonoBehaviour<Battle.BattleManager>.Instance.PlayerData.voicePath;
		var voiceCueName = rankMatchResultModel.GetRankVoiceCueName();

		Debug.LogFormat("[PlayVoice] {0} : {1}", voicePath, voiceCueName);
		SingletonMonoBehaviour<Assets.CRISoundPlayer>.Instance.PlayVoice(voiceCueName, voicePath);

		var titleName = rankMatchResultModel.AfterMultiData.Title;
		var rank = rankMatchResultModel.AfterMultiData.Rank;
		// God-rank icons are keyed by title alone and other icons by title and rank, so title T
		// with rank 3 gives Rank/T_3.png.
		var relativePath = rankMatchResultModel.IsGodRank(true) ? string.Format("Rank/{0}.png", titleName) : string.Format("Rank/{0}_{1}.png", titleName, rank);

		// Subscribing starts the load; the result is not used.
		AssetLoader.Instance.SetTextureAsObservable(relativePath, ImageSize.UnSpecified, resultUI.rankIcon).Subscribe();

		if (rankMatchResultModel.IsGodRank(true))
		{
			resultUI.godRankNum.Clear();
			resultUI.godRankNum.Draw(rankMatchResultModel.AfterGodRank);
			int rankingRewardIndex = CheckRankingRewardIndex(rankMatchResultModel.AfterGodRank);
			int eventID = (from x in UserDataRepository.Instance.multiBattleHomeModel.Schedule where x.EventType == 1 select x).FirstOrDefault().EventId;
			MasterRankMatchRankingRewardModel[] rankingMaster = (from x in SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterRankMatchRankingRewards where x.EventId == eventID select x).ToArray();
			// Index 0 is the best tier, so there is no higher threshold to name and a
			// keep-position message is shown instead.
			if (rankingRewardIndex == 0)
			{
				resultUI.rewardupText.text = "ランクマッチ終了まで\n今の順位をキープしましょう！";
			}
			else
			{
				int rewardUpRank = -1;
				// The next-better tier sits at index-1, and its RankingMin is the worst ranking
				// that still earns it. For example, tiers {Min 3, Max 1} and {Min 10, Max 4} with
				// god rank 7 give index 1 and a target of 3. An index outside the table uses the
				// last tier's RankingMin.
				if (0 <= rankingRewardIndex - 1 && rankingRewardIndex - 1 < rankingMaster.Length)
				{
					rewardUpRank = rankingMaster[rankingRewardIndex - 1].RankingMin;
				}
				else
				{
					rewardUpRank = rankingMaster[rankingMaster.Length - 1].RankingMin;
				}
				// A target of zero or less hides the hint text.
				if (0 < rewardUpRank)
				{
					resultUI.rewardupText.text = "<color=#FF2DE8>" + rewardUpRank.ToString() + "位キープ</color>で\n報酬がさらにアップします！";
				}
				else
				{
					resultUI.rewardupText.gameObject.SetActive(false);
				}
			}
		}
		else
		{
			// A non-god rank is first mapped to a hierarchy number and then to a hierarchy reward
			// tier.
			int hierarchy = GetRankHierarchy(rankMatchResultModel.AfterMultiData.Title, rankMatchResultModel.AfterMultiData.Rank);
			int rankingRewardIndex = CheckHierarchyRewardIndex(hierarchy);
			int eventID = (from x in UserDataRepository.Instance.multiBattleHomeModel.Schedule where x.EventType == 1 select x).FirstOrDefault().EventId;
			MasterRankMatchHierarchyRewardModel[] hierarchyMaster = (from x in SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterRankMatchHierarchyRewards where x.EventId == eventID select x).ToArray();
			MasterRankMatchRankModel[] rankMaster = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterRankMatchRanks;

			string title = string.Empty;
			string rewardRank = string.Empty;

			// hierarchyMaster is filtered by event the same way as the list in
			// CheckHierarchyRewardIndex, so its index lines up with this table.
			if (0 <= rankingRewardIndex - 1 && rankingRewardIndex - 1 < hierarchyMaster.Length)
			{
				// The target is the event rank whose Hierarchy equals the next-better tier's
				// HierarchyMin. For example, tiers {Min 20, Max 15} and {Min 14, Max 1} with
				// hierarchy 10 give index 1, so the target is hierarchy 20.
				foreach (var x in rankMaster)
				{
					if (x.EventId == eventID && x.Hierarchy == hierarchyMaster[rankingRewardIndex - 1].HierarchyMin)
					{
						title = x.Title;
						rewardRank = x.Rank;
						break;
					}
				}
			}
			else
			{
				// Reached for tier index 0 or an index outside the table: the target becomes the
				// largest HierarchyMin among the event's tiers.
				int rewardUpHierarchy = -1;
				for (int i = 0; i < hierarchyMaster.Length; ++i)
				{
					if (hierarchyMaster[i].EventId == eventID && rewardUpHierarchy < hierarchyMaster[i].HierarchyMin)
					{
						rewardUpHierarchy = hierarchyMaster[i].HierarchyMin;
					}
				}

				foreach (var x in rankMaster)
				{
					if (x.EventId == eventID && x.Hierarchy == rewardUpHierarchy)
					{
						title = x.Title;
						rewardRank = x.Rank;
						break;
					}
				}
			}
			// If no rank matched, title and rewardRank stay empty and the text is still set; the
			// god-rank path is the only one that can hide it.
			resultUI.rewardupText.text = "<color=#FF2DE8>" + title + " " + rewardRank + "到達</color>で\n報酬がさらにアップします！";
		}
	}

	private void PageAnimation()
	{
		resultUI.titleAnimSeq = DOTween.Sequence();
		// Scales the background up to rankupBgAnimScale and back to 1, repeating endlessly (-1
		// loops) until OnHideComplete kills it.
		resultUI.titleAnimSeq.Append(resultUI.rankupBgRect.DOScale(resultUI.rankupBgAnimScale, resultUI.rankupBgAnimSec))
			.Append(resultUI.rankupBgRect.DOScale(1, resultUI.rankupBgAnimSec))
			.SetLoops(-1);
	}

	private void RankRewardUpAnim()
	{
		//UP文字出し入れ
		resultUI.rewardupAnimSeq = DOTween.Sequence();
		// Slides the banner to its end anchor, holds for rankupStopIntervalSec, then slides it
		// back to its start; the background sequence below runs on the same timing in parallel.
		resultUI.rewardupAnimSeq.Append(resultUI.rewardupParts.DOMove(resultUI.rewardupEnd.position, resultUI.rankupInSec).SetEase(Ease.OutCirc))
				 .AppendInterval(resultUI.rankupStopIntervalSec)
				 .Append(resultUI.rewardupParts.DOMove(resultUI.rewardupStart.position, resultUI.rankupInSec).SetEase(Ease.OutCirc));

		resultUI.rewardupBgAnimSeq = DOTween.Sequence();
		resultUI.rewardupBgAnimSeq.Append(resultUI.rewardupBgParts.DOMove(resultUI.rewardupBgEnd.position, resultUI.rankupInSec).SetEase(Ease.OutCirc))
				 .AppendInterval(resultUI.rankupStopIntervalSec)
				 .Append(resultUI.rewardupBgParts.DOMove(resultUI.rewardupBgStart.position, resultUI.rankupInSec).SetEase(Ease.OutCirc));
	}

	private bool IsRankRewardUp(MultiBattleRankMatchResultModel rankMatchResultModel)
	{
		// Compares the tier indices before and after the match, and a smaller after index means a
		// better tier. For example, 2 before and 1 after returns true, while equal indices return
		// false.
		if (rankMatchResultModel.IsGodRank(false))
		{
			int currentIndex = CheckRankingRewardIndex(rankMatchResultModel.AfterGodRank);
			int beforeIndex = CheckRankingRewardIndex(rankMatchResultModel.BeforeGodRank);

			return currentIndex < beforeIndex;
		}
		else
		{
			int currentHierarchy = GetRankHierarchy(rankMatchResultModel.AfterMultiData.Title, rankMatchResultModel.AfterMultiData.Rank);
			int beforeHierarchy = GetRankHierarchy(rankMatchResultModel.BeforeMultiData.Title, rankMatchResultModel.BeforeMultiData.Rank);
			int currentIndex = CheckHierarchyRewardIndex(currentHierarchy);
			int beforeIndex = CheckHierarchyRewardIndex(beforeHierarchy);

			return currentIndex < beforeIndex;
		}
	}

	/// <summary>
	/// Returns the first tier whose range contains the ranking, with RankingMin as the larger
	/// bound, so ranking 5 matches {Min 10, Max 4}. A ranking that matches no tier gets the last
	/// index, and an empty table gives -1.
	/// </summary>
	private int CheckRankingRewardIndex(int ranking)
	{
		int eventID = (from x in UserDataRepository.Instance.multiBattleHomeModel.Schedule where x.EventType == 1 select x).FirstOrDefault().EventId;
		MasterRankMatchRankingRewardModel[] rankingMaster = (from x in SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterRankMatchRankingRewards where x.EventId == eventID select x).ToArray();

		for (int i = 0; i < rankingMaster.Length; ++i)
		{
			if (rankingMaster[i].RankingMin >= ranking && ranking >= rankingMaster[i].RankingMax)
			{
				return i;
			}
		}

		return rankingMaster.Length - 1;
	}

	/// <summary>
	/// Does the same lookup over hierarchy tiers, with HierarchyMin as the larger bound; a
	/// hierarchy that matches no tier gets the last index.
	/// </summary>
	private int CheckHierarchyRewardIndex(int hierarchy)
	{
		int eventID = (from x in UserDataRepository.Instance.multiBattleHomeModel.Schedule where x.EventType == 1 select x).FirstOrDefault().EventId;
		MasterRankMatchHierarchyRewardModel[] rankingMaster = (from x in SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterRankMatchHierarchyRewards where x.EventId == eventID select x).ToArray();

		for (int i = 0; i < rankingMaster.Length; ++i)
		{
			if (rankingMaster[i].HierarchyMin >= hierarchy && hierarchy >= rankingMaster[i].HierarchyMax)
			{
				return i;
			}
		}

		return rankingMaster.Length - 1;
	}

	/// <summary>
	/// Returns the Hierarchy of the event rank whose title and rank match exactly. With no match it
	/// returns the event's rank count minus one, so 30 ranks give 29.
	/// </summary>
	private int GetRankHierarchy(string title, string rank)
	{
		int eventID = (from x in UserDataRepository.Instance.multiBattleHomeModel.Schedule where x.EventType == 1 select x).FirstOrDefault().EventId;
		MasterRankMatchRankModel[] rankingMaster = (from x in SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterRankMatchRanks where x.EventId == eventID select x).ToArray();

		for (int i = 0; i < rankingMaster.Length; ++i)
		{
			if (title == rankingMaster[i].Title && rank == rankingMaster[i].Rank)
			{
				return rankingMaster[i].Hierarchy;
			}
		}

		return rankingMaster.Length - 1;
	}

	/// <summary>
	/// Called when this instance page is shown.
	/// </summary>
	protected override void OnShowStart()
	{
		base.OnShowStart();
		// Display runs on every show, so the voice, texts and tweens are built again each time the
		// page appears.
		Display();
	}

	protected override void OnHideComplete()
	{
		base.OnHideComplete();
		// Stops the endless pulse together with both banner sequences.
		resultUI.titleAnimSeq.Kill();
		resultUI.rewardupAnimSeq.Kill();
		resultUI.rewardupBgAnimSeq.Kill();
	}

	void IDataReceiver.SetReceivableData(ReceivableDataBase data)
	{
		// The as cast expects BattleResultRankupPageData; only its winner flag is kept.
		winner = (data as BattleResultRankupPageData).winner;
	}
}
