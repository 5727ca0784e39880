/*
 * Shows one home banner: OnRefreshElement takes the banner model at the layout element's index
 * from the owning HomePage's model list and loads its image. A click runs the base Link coroutine
 * with that model's link and content id.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class HomeBannerItem : MonoBehaviourBase
{
	[SerializeField]
	private HomePage _homePage;

	[SerializeField]
	private Button _submit;

	[SerializeField]
	private Image _img;

	private UserBannerModel bannerModel;

	void Start ()
	{
		//全部元からアサインしたので大丈夫
		_submit.OnClickAsObservable ().Subscribe (_ => OnSubmit ()).AddTo (this.gameObject);
	}

	void OnSubmit ()
	{
		StartCoroutine (Link (this.bannerModel.Link, this.bannerModel.ContentId));
	}

	public void OnRefreshElement (LayoutElementEx _element)
	{
		var num = _element.index;
		this.bannerModel = this._homePage.model[num];
		AssetLoader.Instance.SetTextureAsObservable (this.bannerModel.ImgPath, ImageSize.UnSpecified, this._img).Subscribe ();
	}
}
