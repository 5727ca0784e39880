/*
 * Lists the user level masters whose Num is above zero, keeping them in displayingLevels for the
 * scroll cells, under the profile title and a light green background.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// The rewards of the levels, one LevelRewardItem row for each level that gives one.
/// </summary>
public class LevelRewardPage : PagePresenter, IRightNavigationParts, IHelpParts, IBackButton, IBgEffect
{
	[SerializeField]
	private InfiniteScrollEx _scroll;

	protected override void OnShowStart()
	{
		base.OnShowStart();
		// Levels with Num 0 or less get no row; the master order is kept.
		SingletonMonoBehaviour<UserDataRepository>.Instance.displayingLevels = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterUserLevels
			.Where(x => x.Num > 0).ToArray();
		_scroll.RefreshItems(SingletonMonoBehaviour<UserDataRepository>.Instance.displayingLevels.Length);
	}

	string IRightNavigationParts.GetTitle()
	{
		return SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("Title_Profile");
	}

	void IHelpParts.OnHelp()
	{
		Application.OpenURL("http://game.example/webview/help/menu.html#sub01");
	}

	void IBackButton.OnBack()
	{
		SingletonMonoBehaviour<UIManager>.Instance.HidePage();
	}

	BgEffectParts.ColorCategory IBgEffect.GetBgColor()
	{
		return BgEffectParts.ColorCategory.LightGreen;
	}
}
