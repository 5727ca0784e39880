using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

/// <summary>
/// The player's level and the exp toward the next one, with the way to the level rewards.
/// </summary>
public class LevelTopPage : PagePresenter, IRightNavigationParts, IHelpParts, IBackButton, IBgEffect
{
	[SerializeField]
	private Text _level;
	[SerializeField]
	private Text _exp;
	[SerializeField]
	private Slider _expSlider;
	[SerializeField]
	private Button _reward;

	void Start()
	{
		_reward.OnClickAsObservable()
			.Subscribe(_ => SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.LevelReward))
			.AddTo(gameObject);
	}

	protected override void OnShowStart()
	{
		base.OnShowStart();
		var common = SingletonMonoBehaviour<UserDataRepository>.Instance.common;
		var level = common.GetUserLevelMaster();
		// The next row of the level table ends the bar; past the table it shows "-".
		var next = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterUserLevels.FirstOrDefault(x => x.TotalExp > common.Exp);
		_level.text = string.Format(SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("ProfileText_UserLevel"), level.Level);
		_exp.text = string.Format("{0}/{1}", common.Exp, next != null ? next.TotalExp.ToString() : "-");
		_expSlider.minValue = level.TotalExp;
		_expSlider.maxValue = next != null ? next.TotalExp : level.TotalExp;
		_expSlider.value = common.Exp;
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
