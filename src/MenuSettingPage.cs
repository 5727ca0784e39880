using UnityEngine;
using UnityEngine.UI;
using UniRx;

/// <summary>
/// The settings page of the menu, also opened from a battle; its title, help and back are the other
/// page's. It holds the switch for the opponent's emotes (PhotonManager shows a received emote only
/// while it is on) and a close button, which a battle, having no page beneath this one, needs to leave it.
/// </summary>
public class MenuSettingPage : MenuOtherPage
{
	private const string EmoteKey = "prefix_playerprefs_emote";

	[SerializeField]
	private UI_ToggleTwoButton _emote;

	[SerializeField]
	private Button _close;

	private void Start()
	{
		_emote.OnToggleChanged = on =>
		{
			PlayerPrefs.SetInt(EmoteKey, on ? 1 : 0);
			PlayerPrefs.Save();
		};
		_close.OnClickAsObservable().Subscribe(_ => SingletonMonoBehaviour<UIManager>.Instance.HidePage()).AddTo(gameObject);
	}

	protected override void OnShowStart()
	{
		base.OnShowStart();
		_emote.ChangeToggle(PlayerPrefs.GetInt(EmoteKey) != 0);
	}
}
