/*
 * Fetches the account's takeover code from "auth/takeover" before the page is shown and writes it
 * into the _code text when showing starts. If the request fails, _takeoverCode keeps whatever it
 * held before, so the text shows that previous value.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UniRx;

public class MenuTakeoverPage : PagePresenter, IRightNavigationParts, IHelpParts, ILowerSubTitleParts, IBackButton, IBgEffect
{
	[SerializeField]
	private Text _code;
	private string _takeoverCode;

	void Start()
	{
	}

	public override IEnumerator OnPreShow()
	{
		var api = ObservableClient.Get<TakeoverResponse>("auth/takeover");
		yield return api;
		if (!api.HasError)
		{
			// Only stored on success; the response's auth.TakeoverCode is the displayed value.
			this._takeoverCode = api.Result.auth.TakeoverCode;
		}
	}

	protected override void OnShowStart()
	{
		// Set before base.OnShowStart so the code is already in place as the page starts showing.
		this._code.text = _takeoverCode;
		base.OnShowStart();
	}

	string IRightNavigationParts.GetTitle()
	{
		return SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("Title_Menu");
	}

	void IHelpParts.OnHelp()
	{
		Application.OpenURL("http://game-site.example/webview/help/menu.html#sub07");
	}

	string ILowerSubTitleParts.GetSubTitle()
	{
		return SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("SubTitle_Takeover");
	}

	void IBackButton.OnBack()
	{
		SingletonMonoBehaviour<UIManager>.Instance.HidePage();
	}

	BgEffectParts.ColorCategory IBgEffect.GetBgColor()
	{
		return BgEffectParts.ColorCategory.Red;
	}
}
