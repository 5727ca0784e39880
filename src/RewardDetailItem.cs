/*
 * Fills one reward detail row: the same icon (item type 6, id 0) on every row, and the Title of
 * the parent dialog's model at the given index.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class RewardDetailItem : MonoBehaviour,IScrollItem
{
	[SerializeField]
	private RewardDetailDialog _parent;

	[SerializeField]
	private Image _icon;

	[SerializeField]
	private Text _itemName;

	public void UpdateItem(int count)
	{
		AssetLoader.Instance.SetTextureAsObservable (_icon, 6, 0, ImageSize.UnSpecified).Subscribe ();
		_itemName.text = string.Format(_parent.models[count].Title);
	}
}
