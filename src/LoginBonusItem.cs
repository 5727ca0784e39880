/*
 * Shows one day of the login bonus held by a LoginBonusDialog. UpdateItem gets the model for the
 * index from the parent, fills the icon, day and item texts, and sets the frame sprite from
 * Status. For the entry granted now, it tells the parent with GetAnimationStart, waits 0.7 s,
 * plays a stamp animation and then reports GetAnimationEnd with its index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UniRx;

public class LoginBonusItem : MonoBehaviourBase, IScrollItem
{
	[SerializeField]
	private LoginBonusDialog _parent;

	[SerializeField]
	private Image _itemIcon;

	[SerializeField]
	private Image _get;

	[SerializeField]
	private Image _infoIcon;

	[SerializeField]
	private Button _info;

	[SerializeField]
	private UI_SpriteSwitch _frame;

	[SerializeField]
	private Text _day;

	[SerializeField]
	private Text _itemName;

	private LoginBonusModel model;

	private int index;

	void Start ()
	{
		_info.OnClickAsObservable().Subscribe(_ => OnClickItemDetail(model.ItemType, model.ItemId)).AddTo(this.gameObject);
	}

	public void UpdateItem (int count)
	{
		this.index = count;
		this.model = _parent.GetModel (index);
		//トップレベルに置いてあるので問題ない
		AssetLoader.Instance.SetTextureAsObservable (_itemIcon, model.ItemType, model.ItemId, ImageSize.UnSpecified).Subscribe ();
		_day.text = string.Format ("{0}日目報酬", model.LoginCount);
		_itemName.text = string.Format ("{0} x{1}", model.ItemName, model.Num);

		// NowGet 0 keeps a Status of 1, resets any other Status to 0, and shows the got stamp when
		// IsGet is 1. NowGet 1 forces Status 1 and hides the stamp until the animation shows it.
		switch (model.NowGet)
		{
			case 0:
				if (model.Status != 1)
				{
					model.Status = 0;
				}
				switch (model.IsGet)
				{
					case 0:
						_get.gameObject.SetActive (false);
						break;
					case 1:
						_get.gameObject.SetActive (true);
						break;
				}
				break;

			case 1:
				model.Status = 1;
				_get.gameObject.SetActive (false);
				_parent.GetAnimationStart ();
				StartCoroutine (Animation ());
				break;
		}
		_frame.Change (model.Status);

		_infoIcon.gameObject.SetActive (model.IsEnableInfo ());
		_info.enabled = model.IsEnableInfo ();
	}

	private IEnumerator Animation ()
	{
		yield return new WaitForSeconds (0.7f);
		DOTween.Sequence ().OnStart (() =>
			{
				_get.gameObject.SetActive (true);
				_get.transform.localScale = new Vector3 (2, 2, 2);
			})
			.Append (_get.transform.DOScale (1, 1).SetEase (Ease.OutBounce))
			.OnComplete (() => _parent.GetAnimationEnd (index));
	}
}
