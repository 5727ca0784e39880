using UnityEngine;

/// <summary>
/// The "other" page of the menu; it holds no link that the game names, only its title, help and back,
/// which the settings page shares.
/// </summary>
public class MenuOtherPage : PagePresenter, IRightNavigationParts, IHelpParts, IBackButton
{
	string IRightNavigationParts.GetTitle()
	{
		return SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("Title_Menu");
	}

	void IHelpParts.OnHelp()
	{
		Application.OpenURL("http://game-site.example/webview/help/menu.html");
	}

	void IBackButton.OnBack()
	{
		SingletonMonoBehaviour<UIManager>.Instance.HidePage();
	}
}
