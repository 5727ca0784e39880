/*
 * Shows the player's missions in three tabs, mapping tab index 0, 1 and 2 to mission type 1, 2 and
 * 3. OnPreShow fetches the mission list into the shared UserDataRepository and updates the per-tab
 * badges. OnShowStart then reopens the last selected tab. Refresh filters the missions of the
 * current type into displayingMissions and resizes the scroll to that count. Receive claims one
 * mission, refetches currencies and refreshes both badges and list.
 */
using System;
using System.Collections;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using DG.Tweening;

public class MissionPage : PagePresenter, IRightNavigationParts, IHelpParts, IBackButton, IBgEffect
{
	[SerializeField]
	private UI_TabGroup _tab;
	[SerializeField]
	private Text _tabNormalBadge;
	[SerializeField]
	private Text _tabDailyBadge;
	[SerializeField]
	private Text _tabEventBadge;
	[SerializeField]
	private GameObject _tabNormalNew;
	[SerializeField]
	private GameObject _tabDailyNew;
	[SerializeField]
	private GameObject _tabEventNew;
	[SerializeField]
	private InfiniteScrollEx _scroll;

	/// <summary>
	/// Last selected tab, used to reopen the same tab on the next show; starts at 0.
	/// </summary>
	private int _indexCache;

	/// <summary>
	/// Also decides which help section OnHelp opens; it stays 0 until the first Refresh.
	/// </summary>
	private int missionType;

	void Start()
	{
		this._tab.OnTabChanged += (index, tab) =>
		{
			this.OnTabChanged(index);
		};
	}

	void OnTabChanged(int index)
	{
		this._indexCache = index;
		this.Refresh(index);
	}

	void Refresh(int index)
	{
		// Any index other than 1 or 2 falls back to type 1; for example, index 2 gives type 3 and
		// index 5 gives type 1.
		this.missionType = 1;
		if (index == 1)
		{
			this.missionType = 2;
		}
		else if (index == 2)
		{
			this.missionType = 3;
		}
		// The filtered array is kept in the shared repository, and its length sets the number of
		// scroll items.
		SingletonMonoBehaviour<UserDataRepository>.Instance.displayingMissions =
			SingletonMonoBehaviour<UserDataRepository>.Instance.missions.Where(x => x.Type == this.missionType).ToArray();
		this._scroll.RefreshItems(SingletonMonoBehaviour<UserDataRepository>.Instance.displayingMissions.Length);
		this._scroll.ResetNormalizedPosition();
	}

	void RefreshBadge()
	{
		// For each type, the badge shows the count of receivable missions, and the badge's parent
		// is hidden when that count is 0. The new marker is shown if any mission is new. Two
		// receivable normal missions show "2".
		var tabNormalMissions = SingletonMonoBehaviour<UserDataRepository>.Instance.missions.Where(x => x.Type == 1).ToArray();
		this._tabNormalBadge.text = string.Format("{0}", tabNormalMissions.Where(x => x.CanReceive()).Count());
		this._tabNormalBadge.transform.parent.gameObject.SetActive(tabNormalMissions.Where(x => x.CanReceive()).Count() > 0);
		this._tabNormalNew.SetActive(tabNormalMissions.Where(x => x.IsNew()).Count() > 0);

		var tabDailyMissions = SingletonMonoBehaviour<UserDataRepository>.Instance.missions.Where(x => x.Type == 2).ToArray();
		this._tabDailyBadge.text = string.Format("{0}", tabDailyMissions.Where(x => x.CanReceive()).Count());
		this._tabDailyBadge.transform.parent.gameObject.SetActive(tabDailyMissions.Where(x => x.CanReceive()).Count() > 0);
		this._tabDailyNew.SetActive(tabDailyMissions.Where(x => x.IsNew()).Count() > 0);

		var tabEventMissions = SingletonMonoBehaviour<UserDataRepository>.Instance.missions.Where(x => x.Type == 3).ToArray();
		this._tabEventBadge.text = string.Format("{0}", tabEventMissions.Where(x => x.CanReceive()).Count());
		this._tabEventBadge.transform.parent.gameObject.SetActive(tabEventMissions.Where(x => x.CanReceive()).Count() > 0);
		this._tabEventNew.SetActive(tabEventMissions.Where(x => x.IsNew()).Count() > 0);
	}

	public override IEnumerator OnPreShow()
	{
		var api = ObservableClient.Get<MissionResponse>("missions");
		yield return api;
		// The result is stored only when the request succeeded.
		if (!api.HasError)
		{
			SingletonMonoBehaviour<UserDataRepository>.Instance.missions = api.Result.Missions;
		}
		// Runs even after a failed request, using whatever mission list was already stored.
		this.RefreshBadge();
	}

	protected override void OnShowStart()
	{
		base.OnShowStart();
		// Reapplies the cached tab so the list is rebuilt from the freshly fetched missions.
		this.OnTabChanged(_indexCache);
	}

	string IRightNavigationParts.GetTitle()
	{
		return SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("Title_Request");
	}

	void IHelpParts.OnHelp()
	{
		switch (this.missionType)
		{
			case 1:
			Application.OpenURL("http://game-site.example/webview/help/mission.html#sub01");
			break;
			case 2:
			Application.OpenURL("http://game-site.example/webview/help/mission.html#sub02");
			break;
			case 3:
			Application.OpenURL("http://game-site.example/webview/help/mission.html#sub03");
			break;
			// With missionType still 0, no help page opens.
			default:
			break;
		}
	}

	void IBackButton.OnBack()
	{
		SingletonMonoBehaviour<UIManager>.Instance.HidePage();
	}

	BgEffectParts.ColorCategory IBgEffect.GetBgColor()
	{
		return BgEffectParts.ColorCategory.Yellow;
	}

	/// <summary>
	/// Claims one mission, then refetches currencies, then refreshes badges and the current tab's
	/// list from the locally updated models.
	/// </summary>
	public IEnumerator Receive(UserMissionModel model)
	{
		var missionApi = ObservableClient.Get<MissionResponse>(string.Format("missions/receive/{0}", model.MissionId), false);
		// The input guard and loading indicator cover only the wait for the response;
		// DialogHandler runs after they are released.
		using (base.GetGuardDisposable())
		using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable())
		{
			yield return missionApi;
		}
		yield return ObservableClient.DialogHandler(missionApi);
		if (!missionApi.HasError)
		{
			// Only the local model changes; the mission list is not refetched.
			model.State = 4;
		}

		// Currencies are refetched whether or not the claim succeeded.
		ObservableYieldInstruction<CurrencyResponse> currenciesApi = ObservableClient.Get<CurrencyResponse>("currencies", false);
		using (base.GetGuardDisposable())
		using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable())
		{
			yield return currenciesApi;
		}
		yield return ObservableClient.DialogHandler(currenciesApi);
		if (!currenciesApi.HasError)
		{
			SingletonMonoBehaviour<UserDataRepository>.Instance.currencies = currenciesApi.Result.Currencies;
		}
		this.RefreshBadge();
		this.Refresh(_indexCache);
	}
}
