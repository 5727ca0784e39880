/*
 * Fills one level reward row from displayingLevels at the given index: a localized title with the
 * level inserted, the reward text and the item icon.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class LevelRewardItem : MonoBehaviour, IScrollItem
{
	[SerializeField]
	private Text _title;

	[SerializeField]
	private Text _reward;

	[SerializeField]
	private Image _rewardItem;

	void Start ()
	{

	}

	public void UpdateItem (int count)
	{
		var data = UserDataRepository.Instance.displayingLevels[count];
		_title.text = string.Format(LangaugeManager.Instance.LocalizeText("LevelText_Reward"),data.Level);
		// Gives, for example, "Potionx3", with no space before the x.
		_reward.text = string.Format ("{0}x{1}", data.ItemName, data.Num);
		AssetLoader.Instance.SetTextureAsObservable (_rewardItem, data.ItemType, data.ItemId, ImageSize.UnSpecified).Subscribe ();
	}
}
