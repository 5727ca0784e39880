/*
 * Top menu page that wires each button in Start. Most buttons open another page through
 * UIManager.ShowPage. Help and wiki open external URLs, contact opens an in-app web view with
 * device details, and the title button reloads the title scene. Every subscription is tied with
 * AddTo to this GameObject, so it ends when the object is destroyed. OnShowAwake starts the menu
 * BGM once the base awake step has finished.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;
using UniRx;
using UnityEngine.UI;
using Assets;

public class MenuTopPage : PagePresenter, IRightNavigationParts, IHelpParts, IBgEffect
{
	[SerializeField]
	private UI_ButtonWithHelp _profile;
	[SerializeField]
	private UI_ButtonWithHelp _help;
	[SerializeField]
	private UI_ButtonWithHelp _setting;
	[SerializeField]
	private UI_ButtonWithHelp _wiki;
	[SerializeField]
	private UI_ButtonWithHelp _sound;
	[SerializeField]
	private UI_ButtonWithHelp _takeover;
	[SerializeField]
	private UI_ButtonWithHelp _other;
	[SerializeField]
	private UI_ButtonWithHelp _contact;
	[SerializeField]
	private UI_ButtonWithHelp _title;
	/// <summary>
	/// Prefab instantiated by OpenWebView; it must contain a UniWebView in its children.
	/// </summary>
	[SerializeField]
	private GameObject _webviewProto;

    void Start()
    {
		this._profile.button.OnClickAsObservable().Subscribe(_ =>
			{
				SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.Profile);
			}).AddTo(this.gameObject);

		this._help.button.OnClickAsObservable().Subscribe(_ =>
			{
				Application.OpenURL("http://game-site.example/webview/help/");
			}).AddTo(this.gameObject);

		this._setting.button.OnClickAsObservable().Subscribe(_ =>
			{
				SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.MenuSetting);
			}).AddTo(this.gameObject);

		this._wiki.button.OnClickAsObservable().Subscribe(_ =>
			{
				Application.OpenURL("https://appmedia.jp/revolve");
			}).AddTo(this.gameObject);

		this._sound.button.OnClickAsObservable().Subscribe(_ =>
			{
				SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.MenuSoundDL);
			}).AddTo(this.gameObject);

		this._takeover.button.OnClickAsObservable().Subscribe(_ =>
			{
				SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.MenuTakeover);
			}).AddTo(this.gameObject);

		this._other.button.OnClickAsObservable().Subscribe(_ =>
			{
				SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.MenuOther);
			}).AddTo(this.gameObject);

		this._contact.button.OnClickAsObservable().Subscribe(_ =>
			{
				var deviceModel = SystemInfo.deviceModel;
				// The app version, device model and OS string go through Uri.EscapeDataString
				// because they can contain spaces or other characters not allowed in a query
				// string.
				string url = string.Format("https://game-site.example/webview/support/?user_id={0}&app_version={1}&device_model={2}&os={3}",
					SingletonMonoBehaviour<UserDataRepository>.Instance.common.PlayerId,
					System.Uri.EscapeDataString(Application.version), System.Uri.EscapeDataString(deviceModel), System.Uri.EscapeDataString(SystemInfo.operatingSystem));
				this.OpenWebView(url);
			}).AddTo(this.gameObject);

        _title.button.OnClickAsObservable().Subscribe(_ =>
			{
				// The scene is loaded by the enum member's name, so the name must match a scene in
				// the build.
				SceneManager.LoadScene(Scene.Title.ToString());
			}).AddTo(this.gameObject);
	}

	/// <summary>
	/// Instantiates the web view prefab and holds a guard disposable for as long as the view is
	/// open. The OnShouldClose handler destroys the instance and releases the guard, and returning
	/// true allows the close.
	/// </summary>
	private void OpenWebView(string url)
	{
		var webview = GameObject.Instantiate(this._webviewProto);
		var uniWebview = webview.GetComponentInChildren<UniWebView>();

		IDisposable disposable = base.GetGuardDisposable();

		uniWebview.OnShouldClose += view =>
		{
			GameObject.Destroy(webview);
			disposable.Dispose();
			return true;
		};

		uniWebview.Load(url);
		uniWebview.Show();
	}

	string IRightNavigationParts.GetTitle()
	{
		return SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("Title_Menu");
	}

	public override IEnumerator OnShowAwake()
	{
		yield return base.OnShowAwake();
		// The BGM starts only after the base awake step has completed.
		SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlayBgm("BGM_02",true);
	}

	void IHelpParts.OnHelp()
	{
		Application.OpenURL("http://game-site.example/webview/help/menu.html");
	}

	BgEffectParts.ColorCategory IBgEffect.GetBgColor()
	{
		return BgEffectParts.ColorCategory.Red;
	}
}
