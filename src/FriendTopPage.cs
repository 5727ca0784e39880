using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

/// <summary>
/// The friends menu: the friend list, and a search by player ID whose result is shown in the list.
/// </summary>
public class FriendTopPage : PagePresenter, IRightNavigationParts, IHelpParts, IBackButton
{
	[SerializeField]
	private Button _list;
	[SerializeField]
	private Button _search;

	void Start()
	{
		_list.OnClickAsObservable()
			.Subscribe(_ => SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.FriendList))
			.AddTo(gameObject);
		_search.OnClickAsObservable()
			.Subscribe(_ => StartCoroutine(OnSearchTask()))
			.AddTo(gameObject);
	}

	/// <summary>
	/// A player who is not found is reported by the server's error.
	/// </summary>
	IEnumerator OnSearchTask()
	{
		var dialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.FriendSearch);
		yield return dialog.WaitForDecide();
		SingletonMonoBehaviour<UIManager>.Instance.HideDialog();

		if (dialog.decisionType == DecisionType.No)
		{
			yield break;
		}

		var api = ObservableClient.Get<FriendResponse>(string.Format("friends/search/{0}", SingletonMonoBehaviour<UserDataRepository>.Instance.editingString));
		using (GetGuardDisposable())
		using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable())
		{
			yield return api;
		}

		yield return ObservableClient.DialogHandler(api);

		if (!api.HasError)
		{
			SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.FriendList, true, new FriendListPageData() { friends = api.Result.Friends });
		}
	}

	string IRightNavigationParts.GetTitle()
	{
		return SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("Title_Friend");
	}

	void IHelpParts.OnHelp()
	{
		Application.OpenURL("http://game-site.example/webview/help/");
	}

	void IBackButton.OnBack()
	{
		SingletonMonoBehaviour<UIManager>.Instance.HidePage();
	}
}
