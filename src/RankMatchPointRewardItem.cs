/*
 * Shows one point-threshold reward from rankMatchPointReward at the given index: item icon,
 * threshold text, name with count and a got marker. The button opens the item detail for the
 * cached model, and it and its icon are active only when the model allows info.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class RankMatchPointRewardItem : MonoBehaviourBase, IScrollItem
{
	[SerializeField]
	private MultiRewardPage _parent;

	[SerializeField]
	private Image _itemImg;

	[SerializeField]
	private Image _icon;

    [SerializeField]
    private GameObject _getIcon;

    [SerializeField]
	private Text _pointText;

	[SerializeField]
	private Text _itemName;

	[SerializeField]
	private Button _button;

	private MultiBattleRankMatchPointRewardModel _modelCache;

	void Start ()
	{
		//全部元からアサインしたので大丈夫
		this._button.OnClickAsObservable ().Subscribe (_ => OnClickItemDetail(this._modelCache.ItemType, this._modelCache.ItemId)).AddTo (this.gameObject);
	}
	
	public void UpdateItem (int count)
	{
		this._modelCache = UserDataRepository.Instance.rankMatchPointReward[count];
		//トップレベルに置いてあるので問題ない
		AssetLoader.Instance.SetTextureAsObservable (this._itemImg, this._modelCache.ItemType, this._modelCache.ItemId, ImageSize.UnSpecified).Subscribe ();

		// The parent's display type picks the unit. With Halloween, a point of 50 reads "50個以上で獲得"
		// (a count); otherwise it reads "50pt以上で獲得".
		if(_parent._dataCache.displayType == MultiRewardPage.DisplayType.Halloween)
		{
			this._pointText.text = string.Format ("{0}個以上で獲得", this._modelCache.Point);
		}
		else
		{
			this._pointText.text = string.Format ("{0}pt以上で獲得", this._modelCache.Point);
		}

		this._itemName.text = string.Format ("{0} x{1}", this._modelCache.ItemName, this._modelCache.Num);
		this._getIcon.SetActive(this._modelCache.IsGet);

		this._icon.gameObject.SetActive(this._modelCache.IsEnableInfo());
		this._button.enabled = this._modelCache.IsEnableInfo();
	}
}
