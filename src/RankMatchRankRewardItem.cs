/*
 * Fills a reward list entry for a rank-match bracket from a RewardListModel, then creates each
 * reward through the base Instantiate and starts the base Wait coroutine. UpdateRankingReward
 * draws the bracket bounds as digit sprites, and UpdateTitleReward shows them as rank title images
 * found in the hierarchy list. In both methods, equal Min and Max hide the lower rank object, so
 * only the top bound shows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class RankMatchRankRewardItem : RewardListItemBase
{
	[SerializeField]
	private FixedSpriteDictionary _rankNumberlist;

	[SerializeField]
	private Image _rankImgTop;

	[SerializeField]
	private Image _rankImgBottom;

	[SerializeField]
	private GameObject _rankObject;

	[SerializeField]
	private GameObject _rankTop;

	[SerializeField]
	private GameObject _rankBottom;

	private const string GodPathFormat = "Rank/{0}.png";

	private const string PathFormat = "Rank/{0}_{1}.png";

	/// <summary>
	/// Writes a number as digit sprites into the child Images of imagesParent. It first hides every
	/// child, then puts digit i in child i and leaves leading zeros hidden, and last puts sprite 10
	/// in the final child. There must be at least as many children as digits. For example, with
	/// four children, "120" puts 1, 2 and 0 in children 0 to 2 and sprite 10 in child 3.
	/// </summary>
	private void SetSpriteNumber (string intString, GameObject imagesParent)
	{
		bool isheadZero = true;
		UnityEngine.UI.Image[] rankTops = imagesParent.Children ().Select (x => x.GetComponent<UnityEngine.UI.Image> ()).ToArray ();
		foreach (var ImageNum in rankTops)
		{
			ImageNum.gameObject.SetActive (false);
		}

		for (int i = 0; i < intString.Length; i++)
		{
			var num = int.Parse (intString[i].ToString ());
			if (isheadZero && num == 0 && i != rankTops.Length - 1)
			{
				rankTops[i].gameObject.SetActive (false);
			}
			else
			{
				rankTops[i].sprite = _rankNumberlist.GetSprite (num);
				rankTops[i].gameObject.SetActive (true);
				isheadZero = false;
			}
		}
		rankTops[rankTops.Length - 1].sprite = _rankNumberlist.GetSprite (10);
		rankTops[rankTops.Length - 1].gameObject.SetActive (true);
	}

	public void UpdateRankingReward (RewardListModel model)
	{
		var godPath = string.Format ("Rank/GOD.png");
		var rewardModel = model;
		// Equal bounds mean a single rank, so only the top number, taken from Max, is drawn.
		if (rewardModel.Min == rewardModel.Max)
		{
			this._rankObject.SetActive (false);
		}
		else
		{
			this._rankObject.SetActive (true);
			SetSpriteNumber (rewardModel.Min.ToString (), this._rankBottom);
			//トップレベルに置いてあるので問題ない
			AssetLoader.Instance.SetTextureAsObservable (godPath, ImageSize.UnSpecified, this._rankImgBottom).Subscribe ();
		}
		SetSpriteNumber (rewardModel.Max.ToString (), this._rankTop);
		//トップレベルに置いてあるので問題ない
		AssetLoader.Instance.SetTextureAsObservable (godPath, ImageSize.UnSpecified, this._rankImgTop).Subscribe ();
		for (int i = 0; i < rewardModel.rewards.Length; i++)
		{
			this.Instantiate (rewardModel.rewards[i]);
		}

		StartCoroutine (this.Wait ());
	}

	public void UpdateTitleReward (RewardListModel model)
	{
		var rewardModel = model;
		var list = UserDataRepository.Instance.rankMatchRankReward.HierarchyList;
		if (rewardModel.Min == rewardModel.Max)
		{
			this._rankObject.SetActive (false);
		}
		else
		{
			this._rankObject.SetActive (true);
			// Takes the first hierarchy entry at or below Min. If that entry's hierarchy equals
			// Max, the lower image is hidden as well.
			var data = list.Where (h => h.hierarchy <= rewardModel.Min).FirstOrDefault ();
			if (data.hierarchy == rewardModel.Max)
			{
				this._rankObject.SetActive (false);
			}
			else
			{
				var path = data.Title.ToLower ().Equals ("god") ? string.Format (GodPathFormat, data.Title) : string.Format (PathFormat, data.Title, data.Rank);
				//トップレベルに置いてあるので問題ない
				AssetLoader.Instance.SetTextureAsObservable (path, ImageSize.UnSpecified, this._rankImgBottom).Subscribe ();
			}
		}
		// The top image always comes from the entry whose hierarchy equals Max, with the same god
		// rule for the path.
		var data2 = list.Where (h => h.hierarchy == rewardModel.Max).FirstOrDefault ();
		var path2 = data2.Title.ToLower ().Equals ("god") ? string.Format (GodPathFormat, data2.Title) : string.Format (PathFormat, data2.Title, data2.Rank);
		//トップレベルに置いてあるので問題ない
		AssetLoader.Instance.SetTextureAsObservable (path2, ImageSize.UnSpecified, this._rankImgTop).Subscribe ();

		for (int i = 0; i < rewardModel.rewards.Length; i++)
		{
			this.Instantiate (rewardModel.rewards[i]);
		}

		StartCoroutine (this.Wait ());
	}

	protected override IEnumerator Wait ()
	{
		return base.Wait ();
	}

	protected override void Instantiate (UserItemModel model)
	{
		base.Instantiate (model);
	}
}
