using UnityEngine;

/// <summary>
/// The settings page of the menu, also opened from a battle; it holds no setting that the game reads.
/// </summary>
public class MenuSettingPage : PagePresenter, IRightNavigationParts, IHelpParts, IBackButton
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
