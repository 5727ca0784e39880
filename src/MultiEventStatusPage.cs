/*
 * Shows a status page for one multi-battle event, picked by `_eventType` (5, 6 or 7) and
 * `_eventId`, with one UI group each for Homunculus, Halloween, Christmas and Valentine.
 * `SetReceivableData` must run first to set both values. `OnPreShow` then fetches that event's
 * models from the server, keeps them in fields and publishes marker values to `UserDataRepository`
 * and the background crossfade. `OnShowStart` activates the matching `eventUI` root and draws from
 * those models. `Start` subscribes every group's buttons whatever the type. The tabbed events
 * share `_indexCache` so a tab is redrawn only when it changes, and their DOTween effects sit in
 * lists that are killed on tab change, disable and hide.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using System.Linq;
using UniRx;
using Assets;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using Doozy.Engine.UI;
using MiniJSON;

public class MultiEventStatusPage : PagePresenter,IRightNavigationParts,IHelpParts,IBackButton,IBgEffect,IDataReceiver
{
	/// <summary>
	/// Root objects per event, indexed 0 Homunculus, 1 Halloween, 2 Christmas, 3 Valentine.
	/// `OnShowStart` deactivates them all before one of the Display methods turns its own root back
	/// on.
	/// </summary>
	[Header("Common")]
	[SerializeField]
	private GameObject[] eventUI;
	/// <summary>
	/// Switched to the same index as the active `eventUI` root in `OnShowStart`.
	/// </summary>
	[SerializeField]
	private UI_SpriteSwitch logo;

	private int _eventId;
	private int _eventType;
	/// <summary>
	/// Set true by the reward-list buttons just before they show the MultiReward page, so that
	/// `OnHideStart` keeps the event background. `OnShowStart` resets it to false.
	/// </summary>
	private bool isEventPage;

	[Header("Christmas")]
	[SerializeField]
	private ChristmasUI christmasUI;
	private EventChristmasStatusModel christmasStatusModel;
	private EventChristmasGetSockRewardModel[] sockRewards;
	private EventChristmasProgressModel christmasProgressModel;
	private EventChristmasRankingModel christmasRankingModel;
	/// <summary>
	/// Holds the Christmas shake and sparkle sequences so that `InitEffect` can kill them together.
	/// Killing runs each sequence's OnKill, which resets the alpha or rotation.
	/// </summary>
	private List<Sequence> effectList = new List<Sequence>();
	/// <summary>
	/// Last tab index drawn, shared by the Halloween, Christmas and Valentine tab handlers. -1
	/// means nothing is drawn, so the next tab change always redraws. `OnHideComplete` sets it back
	/// to -1.
	/// </summary>
	private int _indexCache = -1;
	/// <summary>
	/// The stage shown on the progress map, set by `RefreshToy_Christmas` and
	/// `RefreshToy_Valentine`. The rewardInfo buttons of both events read it to open item details.
	/// </summary>
	private EventChristmasProgressMasterModel progressMaster;
	/// <summary>
	/// Non-null while a shake cycle exists, which stops `Shake` from starting a second one.
	/// </summary>
	private Sequence shakeSequence;

	/// <summary>
	/// Inspector-wired widgets for the Christmas page: a tab group with status, progress and
	/// ranking sections.
	/// </summary>
	[Serializable]
	public class ChristmasUI
	{
		public UI_TabGroup tab;
		public Button info;
		public Button close;
		public ChristmasUIStatus christmasUIStatus;
		public ChristmasUIProgress christmasUIProgress;
		public ChristmasUIRanking christmasUIRanking;
	}

	[Serializable]
	public class ChristmasUIStatus
	{
		public Text fukidashi;
		public GameObject badge;
		public Button rewardList;
		public Button advPlay;
		public Button get;
		public Text totalToy;
		public Text todayToy;
		public Text caution;
		/// <summary>
		/// Index 0 is shown on normal days and index 1 on the last day (`IsLastDay` non-zero).
		/// </summary>
		public GameObject[] presentTexts;
		public UI_SpriteSwitch sockImg;
		/// <summary>
		/// The array is reshuffled each time the sparkle effect starts, so it does not keep its
		/// inspector order.
		/// </summary>
		public Image[] kirakira;
	}

	[Serializable]
	public class ChristmasUIProgress
	{
		public GameObject toy;
		public Transform toyParent;
		public Transform label;
		public Button info;
		public Button rewardInfo;
		public Button getReward;
		public Image map;
		public Image reward;
		public Text num;
	}

	[Serializable]
	public class ChristmasUIRanking
	{
		public InfiniteScrollEx scroll;
		public Text myRanking;
	}

	[Header("Halloween")]
	[SerializeField]
	private HalloweenUI halloweenUI;
	private EventHalloweenStatusModel halloweenStatueModel;
	private EventHalloweenProgressModel halloweenProgressModel;
	private EventHalloweenRankingModel halloweenRankingModel;
	/// <summary>
	/// True while a slide-in animation from any of the three OnTapWindow variants plays. It blocks
	/// further taps until OnComplete clears it.
	/// </summary>
	private bool isShow;
	/// <summary>
	/// Chocolate instances made by `Instantiate`, tracked so that `ClearListView` destroys exactly
	/// those.
	/// </summary>
	private List<GameObject> listObject = new List<GameObject>();
	/// <summary>
	/// Slide animation shared by the Halloween, Christmas and Valentine progress tabs. Each
	/// DisplayProgress method completes and kills it before redrawing.
	/// </summary>
	private Sequence ghostAnimation;

	[Serializable]
	public class HalloweenUI
	{
		public UI_TabGroup tab;
		public Button info;
		public Button close;
		public HalloweenUIStatus halloweenUIStatus;
		public HalloweenUIProgress halloweenUIProgress;
		public HalloweenUIRanking halloweenUIRanking;
	}

	[Serializable]
    public class HalloweenUIStatus
	{
		public Button pointReward;
		public Button advPlay;
		public Text candy;
		public Text ranking;
		public Text total;
	}

	[Serializable]
	public class HalloweenUIProgress
	{
		public RawImage reward;
		public GameObject choco;
		public Transform chocoParent;
		public Transform ghost;
		public Button getReward;
		public UI_SpriteSwitch panelNum;
	}

	[Serializable]
	public class HalloweenUIRanking
	{
		public InfiniteScrollEx scroll;
		public Text myRanking;
		public Text preparation;
	}

	[Header("Homunculus")]
	[SerializeField]
	private HomunculusUI homunculusUI;
	private EventHomunculusStatusModel homunculusModel;

	[Serializable]
	public class HomunculusUI
	{
		public Button reward;
		public Button pointReward;
		public Button info;
		public Button close;
		public Text total;
		public Text self;
		public Text point;
	}

	[Header("Valentine")]
	[SerializeField]
	private ValentineUI valentineUI;
	/// <summary>
	/// Valentine data comes from the xmas endpoints, so it reuses the Christmas model types.
	/// `OnPreShow` fills these fields instead of the Christmas ones when `_eventId` is 204.
	/// </summary>
	private EventChristmasStatusModel valentineStatusModel;
	private EventChristmasProgressModel valentineProgressModel;
	private EventChristmasRankingModel valentineRankingModel;
	/// <summary>
	/// Adventure name built by `SetMapData_Valentine` from the map image's file name plus "_1".
	/// `GetProgressReward_Valentine` plays it after a successful claim.
	/// </summary>
	private string advName;
	/// <summary>
	/// Valentine sparkle sequences, killed by `InitEffect_Valentine`. Unlike `effectList`, it holds
	/// no shake sequence.
	/// </summary>
	private List<Sequence> effectList_Valentine = new List<Sequence>();

	[Serializable]
	public class ValentineUI
    {
		public UI_TabGroup tab;
		public Button info;
		public Button close;
		public ValentineUIStatus valentineUIStatus;
		public ValentineUIProgress valentineUIProgress;
		public ValentineUIRanking valentineUIRanking;
	}

	[Serializable]
	public class ValentineUIStatus
	{
		public Text fukidashi;
		public GameObject badge;
		public Button rewardList;
		public Button advPlay;
		public Button get;
		public Text totalFavorability;
		public Text todayFavorability;
		public Text caution;
		public GameObject[] presentTexts;
		public UI_SpriteSwitch sockImg;
		public Image[] kirakira;
	}

	/// <summary>
	/// `panelProto` and `progressProto` are templates cloned under `panelParent` and
	/// `progressParent` by `RefreshToy_Valentine`.
	/// </summary>
	[Serializable]
	public class ValentineUIProgress
	{
		public GameObject panelProto;
		public GameObject progressProto;
		public Transform panelParent;
		public Transform progressParent;
		public Transform progress;
		public Button info;
		public Button rewardInfo;
		public Button getReward;
		public Image map;
		public Image reward;
		public Text num;
		public GameObject[] chara;
		
	}

	[Serializable]
	public class ValentineUIRanking
    {
		public InfiniteScrollEx scroll;
		public Text myRanking;
    }

	// Use this for initialization
	void Start()
	{
		// All four setup methods run whatever the event type, so every group's buttons are
		// subscribed once. `AddTo(this)` ties each subscription to this component's lifetime.
		HomunculusStart();
		HalloweenStart();
		ChristmasStart();
		ValentineStart();
	}

	private void OnDisable()
	{
		// Only the Christmas effect list is killed here. The Valentine sequences are killed on tab
		// change and status redraw.
		InitEffect();
	}

	public override IEnumerator OnPreShow()
	{
		// For each type, each request is yielded until it finishes, then `DialogHandler` handles
		// any error dialog. On an error the coroutine stops there, so fields already filled by
		// earlier requests stay set and later ones keep their previous values.
		switch (_eventType)
		{
			case 5:
				{
					// Homunculus (type 5) makes a single status request and reads its result
					// after an error check, like the other event types.
					var api = ObservableClient.Get<EventHomunculusStatusResponse>(string.Format("multibattle/homunculus/status/{0}", _eventId));
					yield return api;
					yield return ObservableClient.DialogHandler(api, false);
					if (api.HasError)
					{
						yield break;
					}

					homunculusModel = api.Result.Status;
				}
				// The Homunculus point goes to the shared repository. `isEventPageType` and
				// shadow-color index 0 mark this event for the background crossfade, which is
				// applied at once.
				SingletonMonoBehaviour<UserDataRepository>.Instance.eventPoint = homunculusModel.Point;
				SingletonMonoBehaviour<UserDataRepository>.Instance.isEventPageType = 5;
				SingletonMonoBehaviour<L2DCrossFade>.Instance.shadowcolor = BgEffectParts._eventShwdowColor[0];
				SingletonMonoBehaviour<L2DCrossFade>.Instance.CrossFadeDirect();

				break;
			case 6:
				{
					// The three Halloween requests run one after another: status, progress,
					// ranking. A failure in one skips the rest.
					var api = ObservableClient.Get<EventHalloweenStatusResponse>(string.Format("multibattle/halloween/status/{0}", _eventId));
					yield return api;
					yield return ObservableClient.DialogHandler(api, false);
					if (api.HasError)
					{
						yield break;
					}
					halloweenStatueModel = api.Result.Status;
				}

				{
					var api = ObservableClient.Get<EventHalloweenProgressResponse>(string.Format("multibattle/halloween/progress/{0}", _eventId));
					yield return api;
					yield return ObservableClient.DialogHandler(api, false);
					if (api.HasError)
					{
						yield break;
					}

					halloweenProgressModel = api.Result.Progress;
				}

				{
					var api = ObservableClient.Get<EventHalloweenRankingResponse>(string.Format("multibattle/halloween/ranking/{0}/500", _eventId));
					yield return api;
					yield return ObservableClient.DialogHandler(api, false);
					if (api.HasError)
					{
						yield break;
					}
					halloweenRankingModel = api.Result.Ranking;
				}

				// The ranking is stored in the repository slot `eventHalloweenRankingModel`. The
				// preparation text appears only when there are no rankers, and the scroll is
				// rebuilt with the ranker count.
				SingletonMonoBehaviour<UserDataRepository>.Instance.eventHalloweenRankingModel=halloweenRankingModel;
				halloweenUI.halloweenUIRanking.preparation.gameObject.SetActive(halloweenRankingModel.Rankers.Length == 0);
				halloweenUI.halloweenUIRanking.scroll.RefreshItems(halloweenRankingModel.Rankers.Length);

				SingletonMonoBehaviour<UserDataRepository>.Instance.isEventPageType = 6;
				SingletonMonoBehaviour<L2DCrossFade>.Instance.shadowcolor = BgEffectParts._eventShwdowColor[1];
				SingletonMonoBehaviour<L2DCrossFade>.Instance.CrossFadeDirect();

				break;
			case 7:
				{
					var api = ObservableClient.Get<EventChristmasStatusResponse>(string.Format("multibattle/xmas/status/{0}", _eventId));
					yield return api;
					yield return ObservableClient.DialogHandler(api, false);
					if (api.HasError)
					{
						yield break;
					}
					// Christmas and `_eventId` 204 use the same xmas endpoints. Only the field
					// receiving each result differs.
					if (_eventId == 204) valentineStatusModel = api.Result.Status;
					else christmasStatusModel = api.Result.Status;
				}

				{
					var api = ObservableClient.Get<EventChristmasProgressResponse>(string.Format("multibattle/xmas/progress/{0}", _eventId));
					yield return api;
					yield return ObservableClient.DialogHandler(api, false);
					if (api.HasError)
					{
						yield break;
					}
					if (_eventId == 204) valentineProgressModel = api.Result.Progress;
					else christmasProgressModel = api.Result.Progress;
				}

				{
					var api = ObservableClient.Get<EventChristmasRankingResponse>(string.Format("multibattle/xmas/ranking/{0}/500", _eventId));
					yield return api;
					yield return ObservableClient.DialogHandler(api, false);
					if (api.HasError)
					{
						yield break;
					}
					if (_eventId == 204)
                    {
						valentineRankingModel = api.Result.Ranking;
						// Both branches write the same repository slot as the Halloween case, so
						// it holds the ranking of whichever event was prepared last.
						SingletonMonoBehaviour<UserDataRepository>.Instance.eventHalloweenRankingModel = valentineRankingModel;
						valentineUI.valentineUIRanking.scroll.RefreshItems(valentineRankingModel.Rankers.Length);
					}
					else
                    {
						christmasRankingModel = api.Result.Ranking;
						SingletonMonoBehaviour<UserDataRepository>.Instance.eventHalloweenRankingModel = christmasRankingModel;
						christmasUI.christmasUIRanking.scroll.RefreshItems(christmasRankingModel.Rankers.Length);
					}
				}

				if(_eventId == 204)
                {
					// `_eventId` 204 gets marker -7 and shadow index 3; any other type-7 event
					// gets marker 7 and shadow index 2.
					SingletonMonoBehaviour<UserDataRepository>.Instance.isEventPageType = -7;
					SingletonMonoBehaviour<L2DCrossFade>.Instance.shadowcolor = BgEffectParts._eventShwdowColor[3];
				} else
                {
					SingletonMonoBehaviour<UserDataRepository>.Instance.isEventPageType = 7;
					SingletonMonoBehaviour<L2DCrossFade>.Instance.shadowcolor = BgEffectParts._eventShwdowColor[2];
				}
				SingletonMonoBehaviour<L2DCrossFade>.Instance.CrossFadeDirect();

				break;
		}
	}

    protected override void OnShowStart()
    {
		// Draws from the models that `OnPreShow` filled, so it must follow a successful
		// `OnPreShow`. The logo index matches the `eventUI` index used by each Display method.
		base.OnShowStart();
		eventUI.ToList().ForEach(x=>x.SetActive(false));
		isEventPage = false;
		switch (_eventType)
		{
			case 5:
				logo.Change(0);
				HomunculusDisplay();
				break;
			case 6:
				logo.Change(1);
				HalloweenDisplay();			
				break;
			case 7:
				if (_eventId == 204)
                {
					logo.Change(3);
					ValentineDisplay();
					// Christmas and Valentine open on tab 1 (status) through the tab group.
					// Halloween instead calls its handler directly with 0 inside
					// `HalloweenDisplay`.
					valentineUI.tab.Change(1);
				}
				else
                {
					logo.Change(2);
					ChristmasDisplay();
					christmasUI.tab.Change(1);
				}
				break;
		}
    }

    protected override void OnHideStart()
    {
		StopCoroutine("Effect");
		base.OnHideStart();
		// When a reward page was opened from here, the event background is left in place.
		// Otherwise the marker is cleared and the shadow color goes back to the one indexed by the
		// user's `PartnerId`.
		if (!isEventPage)
		{
			SingletonMonoBehaviour<UserDataRepository>.Instance.isEventPageType = 0;
			SingletonMonoBehaviour<L2DCrossFade>.Instance.shadowcolor = BgEffectParts._shwdowColor[SingletonMonoBehaviour<UserDataRepository>.Instance.common.PartnerId];
			SingletonMonoBehaviour<L2DCrossFade>.Instance.CrossFadeDirect();
		}
    }

    protected override void OnHideComplete()
    {
		base.OnHideComplete();
		// Resetting `_indexCache` to -1 makes the next show redraw its first tab even if it has
		// the same index. Halloween also destroys its chocolate icons and selects tab 0 again;
		// Christmas kills its effects.
		switch (_eventType)
		{
			case 5:
				break;
			case 6:
				ClearListView();
				halloweenUI.tab.Change(0);
				_indexCache = -1;
				break;
			case 7:
				if (_eventId == 204)
                {
					_indexCache = -1;
				}
                else
                {
					_indexCache = -1;
					InitEffect();
				}
				break;
		}
    }

    public string GetTitle()
    {
		// Title text comes from the localization key "Title_Event" for every event type.
		return SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("Title_Event");
	}

	void IHelpParts.OnHelp()
	{
		// Opens the event reward web page for `_eventId` in the system browser.
		Application.OpenURL(string.Format("https://game.example/webview/event_reward/{0}.html",_eventId));
	}

    void IBackButton.OnBack()
    {
		SingletonMonoBehaviour<UIManager>.Instance.HidePage();
    }

    BgEffectParts.ColorCategory IBgEffect.GetBgColor()
    {
		// Always yellow, whatever the event type.
		return BgEffectParts.ColorCategory.Yellow;
	}

    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        // `data` must be a `MultiEventStatusPageData`. With any other type the `as` cast gives
        // null and reading `eventId` throws. Must run before `OnPreShow`, which reads both values.
        _eventId = (data as MultiEventStatusPageData).eventId;
        _eventType = (data as MultiEventStatusPageData).eventType;
    }

	#region Christmas
	void ChristmasStart()
	{
		// Christmas tab indices are 1 status, 2 progress and 3 ranking. The initial `Change(1)`
		// here applies only to type-7 events other than 204.
		christmasUI.tab.OnTabChanged += (index, tab) => OnTabChanged_Christmas(index);
		if (_eventType == 7 && _eventId != 204) christmasUI.tab.Change(1);

		christmasUI.info.OnClickAsObservable()
			.Subscribe(_ =>
			{
				Application.OpenURL(string.Format("http://game.example/webview/event_reward/{0}.html", _eventId));
			}).AddTo(this);

		christmasUI.close.OnClickAsObservable()
			.Subscribe(_ =>
			{
				SingletonMonoBehaviour<UIManager>.Instance.HidePage();
			}).AddTo(this);

		christmasUI.christmasUIStatus.advPlay.OnClickAsObservable()
			.Subscribe(_ =>
			{
				// Both the event-type check and the scene choice read homeEventModel. The scene
				// played is the StartAdv of the type-7 entry.
				if(SingletonMonoBehaviour<UserDataRepository>.Instance.homeEventModel.Any(x => x.EventType == 7))
				{
					// With no type-7 entry, or an empty `StartAdv`, no scene loads and only a
					// warning is logged.
					if(!string.IsNullOrEmpty(SingletonMonoBehaviour<UserDataRepository>.Instance.homeEventModel.FirstOrDefault(x => x.EventType == 7).StartAdv))
					{
						var model = SingletonMonoBehaviour<UserDataRepository>.Instance.homeEventModel.FirstOrDefault(x => x.EventType == 7);
						SingletonMonoBehaviour<UserDataRepository>.Instance.playingEventAdv = model.StartAdv;
						SceneManager.LoadScene(Scene.Adventure.ToString());
					} else if (string.IsNullOrEmpty(SingletonMonoBehaviour<UserDataRepository>.Instance.homeEventModel.FirstOrDefault(x => x.EventType == 7).StartAdv))
					{
						Debug.LogWarning("マスタにADVが存在しない");
					}
				} else
                {
					Debug.LogWarning("ADVなし");
				}
			}).AddTo(this);

		christmasUI.christmasUIStatus.rewardList.OnClickAsObservable()
			.Subscribe(_ =>
			{
				// Setting `isEventPage` before `ShowPage` makes the coming hide keep the event
				// background.
				isEventPage = true;
				// The reward page's event id and banner come from the first type-7 entry in the
				// home schedule, not from `_eventId`.
				var eventId = SingletonMonoBehaviour<UserDataRepository>.Instance.multiBattleHomeModel.Schedule.FirstOrDefault(x => x.EventType == 7).EventId;
				var bannerPath = SingletonMonoBehaviour<UserDataRepository>.Instance.multiBattleHomeModel.Schedule.FirstOrDefault(x => x.EventType == 7).ImagePath;
				SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.MultiReward, true, new MultiRewardPageData { eventId = eventId, tabIndex = 0, displayType = MultiRewardPage.DisplayType.Christmas, bannerPath = bannerPath });
			}).AddTo(this);

		christmasUI.christmasUIStatus.get.OnClickAsObservable()
			.Subscribe(_ =>
			{
				StartCoroutine(GetSockReward_Christmas());
			}).AddTo(this);

		christmasUI.christmasUIProgress.getReward.OnClickAsObservable()
			.Subscribe(_ =>
			{
				StartCoroutine(GetProgressReward_Christmas());
			}).AddTo(this);

		christmasUI.christmasUIProgress.map.GetComponent<Button>().OnClickAsObservable()
			.Subscribe(_ =>
			{
				OnTapWindow_Christmas();
			}).AddTo(this);

		christmasUI.christmasUIProgress.rewardInfo.OnClickAsObservable()
			.Subscribe(_ =>
			{
				// Item type 2 opens a card detail and sets that card as `displayingGacha`'s only
				// pickup. Types 4 and 12 open a sleeve detail, and 6 opens the reward titles of
				// the matching reward group. Other types do nothing.
				switch (progressMaster.ItemType)
				{
					case 2:
						var cardModel = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterCards.FirstOrDefault(x => x.CardId == progressMaster.ItemId);
						SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.PickupCards = new int[] { cardModel.CardId };
						SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.CardDetail, new CardDetailDialogData { displayType = CardItemBase.DisplayType.GachaContentPickup, cardMaster = cardModel }, false);
						break;
					case 4:
					case 12:
						SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.SleeveDetail, new SleeveDetailDialogData(){itemId=progressMaster.ItemId,itemType=progressMaster.ItemType}, false);
						break;
					case 6:
						SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.RewardDetail, new RewardDetailDialogData { models = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterTitles.Where(x=>x.RewardGroupId == progressMaster.ItemId).ToArray() }, false);
						break;
				}
			}).AddTo(this);
	}

	private void InitEffect()
	{
		// The list is not emptied here. `DisplayStatus_Christmas` clears it after killing, and
		// `Shake` removes its own entry when a cycle ends.
		foreach(var item in effectList)
		{
			item.Kill();
		}
	}

	private void OnTabChanged_Christmas(int index)
    {
		// Repeated selection of the drawn tab is ignored, so effects and views are not rebuilt.
		// The info button is shown first, and the ranking view hides it again.
		if (_indexCache == index) return;
		christmasUI.info.gameObject.SetActive(true);
		_indexCache = index;
		
		InitEffect();

		switch (_indexCache)
        {
			case 1:
				christmasUI.christmasUIProgress.label.parent.gameObject.SetActive(false);
				DisplayStatus_Christmas();
				break;
			case 2:
				christmasUI.christmasUIProgress.label.parent.gameObject.SetActive(true);
				DisplayProgress_Christmas();
				break;
			case 3:
				christmasUI.christmasUIProgress.label.parent.gameObject.SetActive(false);
				DisplayRanking_Christmas();
				break;

		}
    }

	void ChristmasDisplay()
	{
		// Only activates the root. Content is drawn when `OnShowStart` switches the tab group to
		// status.
		eventUI[2].SetActive(true);
	}

	void DisplayStatus_Christmas()
	{
		// Killing and clearing first means repeated redraws, for example after a sock reward, do
		// not stack sparkle or shake sequences.
		InitEffect();
		effectList.Clear();
		christmasUI.christmasUIStatus.totalToy.text = string.Format("{0}個", christmasStatusModel.Total);
		if(christmasStatusModel.IsLastDay == 0)
        {
			christmasUI.christmasUIStatus.fukidashi.text = string.Format("おもちゃの用意を手伝って欲しいの！\n用意してくれた数に応じて、\n<color=red>次の日お礼も渡しちゃう</color>よ！");
			christmasUI.christmasUIStatus.presentTexts[0].SetActive(true);
			christmasUI.christmasUIStatus.presentTexts[1].SetActive(false);
			christmasUI.christmasUIStatus.todayToy.text = string.Format("今日用意した数\n{0}個", christmasStatusModel.Toy);
			christmasUI.christmasUIStatus.get.gameObject.SetActive(true);
			// A non-zero `SockReward` means a reward is claimable. It switches the sock sprite,
			// shows the badge and the get button's parent, and starts the shake and sparkle
			// effects.
			if(christmasStatusModel.SockReward == 0)
            {
				christmasUI.christmasUIStatus.sockImg.Change(0);
				christmasUI.christmasUIStatus.badge.SetActive(false);
				christmasUI.christmasUIStatus.get.transform.parent.gameObject.SetActive(false);
			} else
            {
				christmasUI.christmasUIStatus.sockImg.Change(1);
				christmasUI.christmasUIStatus.badge.SetActive(true);
				christmasUI.christmasUIStatus.get.transform.parent.gameObject.SetActive(true);
				Shake();

				// Sorting by new GUIDs shuffles the images, so the staggered fade-in order is
				// different on each redraw.
				christmasUI.christmasUIStatus.kirakira = christmasUI.christmasUIStatus.kirakira.ToList().OrderBy(i => Guid.NewGuid()).ToArray();
				Effect();
			}
			// With `SockNext` 30 and `Toy` 18, diff is 12 and the caution text shows 12. When diff
			// is 0 or less, the format string is empty and so is the caption.
			int diff = christmasStatusModel.SockNext - christmasStatusModel.Toy;
			christmasUI.christmasUIStatus.caution.text = string.Format(diff <= 0 ? String.Empty : "あと{0}個で翌日届くプレゼントのグレードUP！", diff);
        } else
        {
			// On the last day the caution text is cleared and today's count and get button are
			// left as they were; only the claimable-sock display is refreshed.
			christmasUI.christmasUIStatus.caution.text = string.Empty;
			christmasUI.christmasUIStatus.presentTexts[0].SetActive(false);
			christmasUI.christmasUIStatus.presentTexts[1].SetActive(true);
			christmasUI.christmasUIStatus.fukidashi.text = string.Format("おもちゃの用意を手伝って欲しいの！\n用意してくれた数に応じて、\nランキング報酬がもらえるよ！");
			if (christmasStatusModel.SockReward == 0)
			{
				christmasUI.christmasUIStatus.sockImg.Change(0);
				christmasUI.christmasUIStatus.badge.SetActive(false);
				christmasUI.christmasUIStatus.get.transform.parent.gameObject.SetActive(false);
			}
			else
			{
				christmasUI.christmasUIStatus.sockImg.Change(1);
				christmasUI.christmasUIStatus.badge.SetActive(true);
				christmasUI.christmasUIStatus.get.transform.parent.gameObject.SetActive(true);
				Shake();

				christmasUI.christmasUIStatus.kirakira = christmasUI.christmasUIStatus.kirakira.ToList().OrderBy(i => Guid.NewGuid()).ToArray();
				Effect();
			}
		}
	}

	void Shake()
    {
		// Builds one cycle: rotate to 0°, six ±5° swings about z, then back to 0°. That is seven
		// appended steps of 0.15 s, about 1.05 s, followed by a 3 s wait.
		if(shakeSequence == null)
        {
			shakeSequence = DOTween.Sequence()
				.OnStart(() => christmasUI.christmasUIStatus.sockImg.transform.DOLocalRotateQuaternion(Quaternion.AngleAxis(0f, new Vector3(0f, 0f, 1f)), 0.15f).SetEase(Ease.Linear))
				.Append(christmasUI.christmasUIStatus.sockImg.transform.DOLocalRotateQuaternion(Quaternion.AngleAxis(5f, new Vector3(0f, 0f, 1f)), 0.15f).SetEase(Ease.Linear))
				.Append(christmasUI.christmasUIStatus.sockImg.transform.DOLocalRotateQuaternion(Quaternion.AngleAxis(5f, new Vector3(0f, 0f, -1f)), 0.15f).SetEase(Ease.Linear))
				.Append(christmasUI.christmasUIStatus.sockImg.transform.DOLocalRotateQuaternion(Quaternion.AngleAxis(5f, new Vector3(0f, 0f, 1f)), 0.15f).SetEase(Ease.Linear))
				.Append(christmasUI.christmasUIStatus.sockImg.transform.DOLocalRotateQuaternion(Quaternion.AngleAxis(5f, new Vector3(0f, 0f, -1f)), 0.15f).SetEase(Ease.Linear))
				.Append(christmasUI.christmasUIStatus.sockImg.transform.DOLocalRotateQuaternion(Quaternion.AngleAxis(5f, new Vector3(0f, 0f, 1f)), 0.15f).SetEase(Ease.Linear))
				.Append(christmasUI.christmasUIStatus.sockImg.transform.DOLocalRotateQuaternion(Quaternion.AngleAxis(5f, new Vector3(0f, 0f, -1f)), 0.15f).SetEase(Ease.Linear))
				.Append(christmasUI.christmasUIStatus.sockImg.transform.DOLocalRotateQuaternion(Quaternion.AngleAxis(0f, new Vector3(0f, 0f, 1f)), 0.15f).SetEase(Ease.Linear))
				.AppendInterval(3.0f)
				.AppendCallback(() =>
				{
					// At the end of a cycle, the sequence drops itself from `effectList`, clears
					// the guard and calls `Shake` again, so the shake repeats every ~4.05 s until
					// it is killed.
					effectList.Remove(shakeSequence);
					shakeSequence = null;
					Shake();
				})
				.OnKill(() =>
				{
					// When killed, the sock is turned back to 0° and the guard is cleared, so a
					// later `Shake` can start a new cycle.
					christmasUI.christmasUIStatus.sockImg.transform.DOLocalRotateQuaternion(Quaternion.AngleAxis(0f, new Vector3(0f, 0f, 1f)), 0.15f).SetEase(Ease.Linear);
					shakeSequence = null;
				});
			effectList.Add(shakeSequence);
		}
	}

	void Effect()
    {
		// Each sparkle starts transparent and waits `DEFAULT_TWEEN_DURATION` times its 1-based
		// position, so sparkles fade in one after another. Each fades to full alpha in 0.5 s.
		// Infinite Yoyo loops play the wait and fade forward and backward repeatedly.
		for (int i = 0; i < christmasUI.christmasUIStatus.kirakira.Length; i++)
		{
			var img = christmasUI.christmasUIStatus.kirakira[i];
			var sequence = DOTween.Sequence()
			.OnStart(() =>
			{
				DOTween.ToAlpha(() => img.color, color => img.color = color, 0f, 0f);
			})
			.AppendInterval(DEFAULT_TWEEN_DURATION * (i + 1))
			.Append(DOTween.ToAlpha(() => img.color, color => img.color = color, 1f, 0.5f))
			.SetLoops(-1, LoopType.Yoyo)
			.OnKill(() =>
			{
				DOTween.ToAlpha(() => img.color, color => img.color = color, 0f, 0f);
			});
			effectList.Add(sequence);
		}
	}

	IEnumerator GetSockReward_Christmas()
    {
		var model = new EventChristmasGetSockRewardModel();
		// The guard and loading disposables end when the using block exits, including on `yield
		// break`, so an error does not leave the screen blocked. No error dialog handler is called
		// here.
		using (GetGuardDisposable())
		using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable())
		{
			var api = ObservableClient.Get<EventChristmasSockRewardResponse>(string.Format("multibattle/xmas/sock_reward/{0}",_eventId), false);
			yield return api;
			if (api.HasError)
			{
				yield break;
			}
			model = api.Result.Reward;
		}

		// Zeroed locally after a successful claim, so the redraw below hides the badge without
		// another status request.
		christmasStatusModel.SockReward = 0;

		var dialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.EventChristmas, new EventChristmasDialogData { displayType = EventChristmasDialog.DisplayType.Reward, rewardModel = model, eventId = _eventId }, false);
		// The page redraws only after the reward dialog is confirmed and hidden.
		yield return dialog.WaitForDecide();

		SingletonMonoBehaviour<UIManager>.Instance.HideDialog();

		DisplayStatus_Christmas();
    }

	void DisplayProgress_Christmas()
	{
		// `Kill(true)` completes the slide before killing it, which runs its OnComplete and resets
		// `isShow`.
		if (ghostAnimation != null && ghostAnimation.IsPlaying())
		{
			ghostAnimation.Kill(true);
		}

		// Puts the label off-screen at x = -1000 at once, which is where the tap animation starts.
		christmasUI.christmasUIProgress.label.DOLocalMoveX(-1000, 0);
		RefreshToy_Christmas();
	}

	void RefreshToy_Christmas()
	{
		ClearListView_Christmas();
		// Case 1 is when no stage is current and every reward status is 2. The last stage is
		// shown, with no get button and label sprite 19.
		if (christmasProgressModel.Master.All(x => x.Now == 0) && christmasProgressModel.Master.All(x => x.RewardStatus == 2))
		{
			progressMaster = christmasProgressModel.Master.Last();
			SetMapData_Christmas(progressMaster);

			christmasUI.christmasUIProgress.getReward.gameObject.SetActive(false);

			christmasUI.christmasUIProgress.label.GetComponent<UI_SpriteSwitch>().Change(19);
		}
		else if (christmasProgressModel.Master.Any(x => x.RewardStatus == 1 && x.Now == 0))
		{
			var listModel = christmasProgressModel.Master.ToList();
			progressMaster = christmasProgressModel.Master.FirstOrDefault(x => x.RewardStatus == 1);
			SetMapData_Christmas(progressMaster);

			christmasUI.christmasUIProgress.getReward.gameObject.SetActive(progressMaster.RewardStatus == 1);
			var index = listModel.IndexOf(progressMaster);
			if (christmasProgressModel.Master.Length == index + 1)
			{
				christmasUI.christmasUIProgress.label.GetComponent<UI_SpriteSwitch>().Change(19);
			}
			else
			{
				christmasUI.christmasUIProgress.label.GetComponent<UI_SpriteSwitch>().Change(index);
			}
		}
		else
		{
			// Case 3 expects a stage with `Now` == 1. `FirstOrDefault` returns null otherwise, and
			// the member reads that follow throw.
			progressMaster = christmasProgressModel.Master.FirstOrDefault(y => y.Now == 1);
			SetMapData_Christmas(progressMaster);
			var toyNum = christmasProgressModel.Toy;
			var needNum = christmasProgressModel.Master.FirstOrDefault(x => x.Now == 1).BreakNum;
			christmasUI.christmasUIProgress.getReward.gameObject.SetActive(christmasProgressModel.Master.FirstOrDefault(x => x.Now == 1).RewardStatus == 1);
			var index = christmasProgressModel.Master.Select((item, idx) => new { Master = item, Index = idx }).Where(item => item.Master.Now == 1).Select(item => item.Index).FirstOrDefault();
			// Example: index 2, `BreakNum` 90, previous `BreakNum` 60, `Toy` 70. remain is 90 / 3
			// = 30 and the progress into this stage is 70 - 60 = 10, so 20 toy icons are made.
			// Stage 0 uses the whole `Toy` count.
			var remain = needNum / (index + 1);
			var challengeResultNum = toyNum;
			if (index > 0)
			{
				challengeResultNum -= christmasProgressModel.Master.ToList()[index - 1].BreakNum;
			}

			for (int i = 0; i < remain - challengeResultNum; i++)
			{
				Instantiate_Christmas(i);
			}

			if (christmasProgressModel.Master.Length == index + 1)
			{
				christmasUI.christmasUIProgress.label.GetComponent<UI_SpriteSwitch>().Change(19);
			}
			else
			{
				christmasUI.christmasUIProgress.label.GetComponent<UI_SpriteSwitch>().Change(index);
			}
		}
	}

	private void SetMapData_Christmas(EventChristmasProgressMasterModel master)
	{
		// Card, sleeve and emote rewards (types 2, 4, 12) look up an image path in master data and
		// show the detail button. Other types load through the type-and-id overload with the
		// button hidden.
		switch (master.ItemType)
		{
			case 2:
				christmasUI.christmasUIProgress.rewardInfo.gameObject.SetActive(true);
				var cardModel = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterCards.FirstOrDefault(x => x.CardId == master.ItemId);
				SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(cardModel.ImgPath, ImageSize.L, christmasUI.christmasUIProgress.reward).Subscribe();
				break;
			case 4:
				christmasUI.christmasUIProgress.rewardInfo.gameObject.SetActive(true);
				var sleeveModel = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterCardSleeves.FirstOrDefault(x => x.Id == master.ItemId);
				SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(sleeveModel.ImgPath, ImageSize.L, christmasUI.christmasUIProgress.reward).Subscribe();
				break;
			case 12:
				christmasUI.christmasUIProgress.rewardInfo.gameObject.SetActive(true);
				var emoteModel = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterEmotes.FirstOrDefault(x => x.EmoteId == master.ItemId);
				SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(emoteModel.ImgPath, ImageSize.UnSpecified, christmasUI.christmasUIProgress.reward).Subscribe();
				break;
			default:
				christmasUI.christmasUIProgress.rewardInfo.gameObject.SetActive(false);
				SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(christmasUI.christmasUIProgress.reward, master.ItemType, master.ItemId, ImageSize.UnSpecified).Subscribe();
				break;
		}
		christmasUI.christmasUIProgress.num.text = string.Format("×{0}", master.Num);

		// Each `SetTextureAsObservable` is subscribed without waiting, so the images may finish
		// loading after this method returns.
		SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(master.ImgPath, ImageSize.UnSpecified, christmasUI.christmasUIProgress.map).Subscribe();
	}

	private void Instantiate_Christmas(int index)
	{
		// `SetParent` keeps world placement by default, so scale and local position are reset
		// afterwards. Even indices use sprite 0 and odd ones sprite 1, giving alternating icons.
		var item = GameObject.Instantiate(christmasUI.christmasUIProgress.toy);
		item.transform.SetParent(christmasUI.christmasUIProgress.toyParent);
		item.transform.localScale = new Vector3(1, 1, 1);
		item.transform.localPosition = Vector3.zero;
		item.GetComponent<UI_SpriteSwitch>().Change(index % 2 == 0 ? 0 : 1);
		item.SetActive(true);
	}

	void ClearListView_Christmas()
	{
		// Every child except one named "None" is destroyed. Destroy is deferred to the end of the
		// frame, so the destroyed children still exist during this loop.
		foreach (Transform child in christmasUI.christmasUIProgress.toyParent)
		{
			if (child.name.Equals("None"))
			{
				continue;
			}
			else
			{
				GameObject.Destroy(child.gameObject);
			}
		}
	}

	/// <summary>
	/// Claims the stage reward, waits 1 s, then reloads progress and redraws. The guard and loading
	/// indicator stay up through the wait.
	/// </summary>
	IEnumerator GetProgressReward_Christmas()
	{
		using (GetGuardDisposable())
		using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable())
		{
			{
				var api = ObservableClient.Get<CommonResponse>(string.Format("multibattle/xmas/progress_reward/{0}", _eventId), false);
				yield return api;
				if (api.HasError)
				{
					// If the claim fails, the unchanged progress is redrawn. If the reload fails,
					// the old model stays and no redraw happens.
					DisplayProgress_Christmas();
					yield break;
				}
			}

			yield return new WaitForSeconds(1);

			{
				var api = ObservableClient.Get<EventChristmasProgressResponse>(string.Format("multibattle/xmas/progress/{0}", _eventId));
				yield return api;
				yield return ObservableClient.DialogHandler(api, false);
				if (api.HasError)
				{
					yield break;
				}

				christmasProgressModel = api.Result.Progress;
			}
		}
		DisplayProgress_Christmas();
	}

	void OnTapWindow_Christmas()
	{
		// `isShow` is shared with the Halloween and Valentine taps, so a running slide blocks all
		// three.
		if (isShow) return;

		SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlaySe("SE_123");
		isShow = true;
		// The label slides from -1000 to 0 in 1 s, stays 3 s, then slides back in 1 s. `isShow`
		// clears after about 5 s.
		ghostAnimation = DOTween.Sequence()
			.SetEase(Ease.Linear)
			.Append(DOTween.Sequence().Append(christmasUI.christmasUIProgress.label.DOLocalMoveX(0, 1f, false)).SetEase(Ease.Linear)
			.AppendInterval(3f)
			.Append(christmasUI.christmasUIProgress.label.DOLocalMoveX(-1000, 1f, false))).SetEase(Ease.Linear)
			.OnComplete(() =>
			{
				isShow = false;
			});
	}

	void DisplayRanking_Christmas()
	{
		christmasUI.info.gameObject.SetActive(false);
		// The ranking scroll was already filled in `OnPreShow`; only the player's own rank is
		// written here.
		christmasUI.christmasUIRanking.myRanking.text = string.Format("{0}位", christmasRankingModel.MyRank);
	}
	#endregion

	#region Halloween
	void HalloweenStart()
	{
		// Halloween tab indices are 0 status, 1 progress and 2 ranking. No initial `Change` is
		// made here, because `HalloweenDisplay` calls the handler directly.
		halloweenUI.tab.OnTabChanged += (index, tab) => OnTabChanged(index);

		halloweenUI.info.OnClickAsObservable()
			.Subscribe(_ =>
			{
				Application.OpenURL(string.Format("http://game.example/webview/event_reward/{0}.html", _eventId));
			}).AddTo(this);

		halloweenUI.close.OnClickAsObservable()
			.Subscribe(_ =>
			{
				SingletonMonoBehaviour<UIManager>.Instance.HidePage();
			}).AddTo(this);

		halloweenUI.halloweenUIStatus.advPlay.OnClickAsObservable()
			.Subscribe(_ =>
			{
				// There is no `Any` check first, unlike the type-7 handlers, so this reads
				// `StartAdv` from whatever `FirstOrDefault` returns for type 6.
				if (!string.IsNullOrEmpty(SingletonMonoBehaviour<UserDataRepository>.Instance.homeEventModel.FirstOrDefault(x => x.EventType == 6).StartAdv))
				{
					var model = SingletonMonoBehaviour<UserDataRepository>.Instance.homeEventModel.FirstOrDefault(x => x.EventType == 6);
					SingletonMonoBehaviour<UserDataRepository>.Instance.playingEventAdv = model.StartAdv;
					SceneManager.LoadScene(Scene.Adventure.ToString());
				}
				else if(string.IsNullOrEmpty(SingletonMonoBehaviour<UserDataRepository>.Instance.homeEventModel.FirstOrDefault(x => x.EventType == 6).StartAdv))
				{
					Debug.LogWarning("ADVが存在しない");
				}
			}).AddTo(this);

		halloweenUI.halloweenUIStatus.pointReward.OnClickAsObservable()
			.Subscribe(_ =>
			{
				// Opens the reward page with tab 0, using the first type-6 schedule entry's event
				// id and banner.
				isEventPage = true;
				var eventId = SingletonMonoBehaviour<UserDataRepository>.Instance.multiBattleHomeModel.Schedule.FirstOrDefault(x => x.EventType == 6).EventId;
				var bannerPath = SingletonMonoBehaviour<UserDataRepository>.Instance.multiBattleHomeModel.Schedule.FirstOrDefault(x => x.EventType == 6).ImagePath;
				SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.MultiReward, true, new MultiRewardPageData { eventId = eventId, tabIndex = 0, displayType = MultiRewardPage.DisplayType.Halloween, bannerPath = bannerPath });
			}).AddTo(this);

		halloweenUI.halloweenUIProgress.getReward.OnClickAsObservable()
			.Subscribe(_=>
			{
				StartCoroutine(GetReward());
			}).AddTo(this);

		halloweenUI.halloweenUIProgress.reward.GetComponent<Button>().OnClickAsObservable()
			.Subscribe(_ =>
			{
				OnTapWindow();
			}).AddTo(this);
	}

	void OnTabChanged(int index)
	{
		// Unlike the Christmas and Valentine handlers, no effect list is killed on a tab change
		// here.
		if (_indexCache == index) return;
		halloweenUI.info.gameObject.SetActive(true);
		_indexCache = index;
		switch (_indexCache)
		{
			case 0:
				DisplayStatus();
				break;
			case 1:
				DisplayProgress();
				break;
			case 2:
				DisplayRanking();
				break;
		}
	}

	void HalloweenDisplay()
	{
		eventUI[1].SetActive(true);
		// Goes around the tab group. It draws only if `_indexCache` is not already 0, which
		// `OnHideComplete` ensures by resetting it to -1.
		OnTabChanged(0);
	}

	void DisplayStatus()
	{
		halloweenUI.halloweenUIStatus.candy.text = string.Format("{0}個", halloweenStatueModel.Candy);
		halloweenUI.halloweenUIStatus.ranking.text = string.Format("{0}位", halloweenStatueModel.Ranking);
		halloweenUI.halloweenUIStatus.total.text = string.Format("{0}個", halloweenStatueModel.Total);
		// `eventPoint` is updated from `Total` on every status draw, not only in `OnPreShow` as
		// for Homunculus.
		SingletonMonoBehaviour<UserDataRepository>.Instance.eventPoint = halloweenStatueModel.Total;
	}

	void DisplayProgress()
	{
		if(ghostAnimation != null &&ghostAnimation.IsPlaying())
        {
			ghostAnimation.Kill(true);
        }

		// Puts the ghost off-screen at x = -1000 at once, where `OnTapWindow` starts its slide.
		halloweenUI.halloweenUIProgress.ghost.DOLocalMoveX(-1000, 0);
		RefreshChoco();
	}
	
	void RefreshChoco()
	{
		ClearListView();
		// The same three-case logic as `RefreshToy_Christmas`, but every reward is looked up as a
		// card, and the panel sprite is clamped instead of using a fixed last-stage sprite.
		if (halloweenProgressModel.Master.All(x => x.Now == 0) && halloweenProgressModel.Master.All(x => x.RewardStatus == 2))
		{
			MasterCardModel cardModel = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterCards.FirstOrDefault(x => x.CardId == halloweenProgressModel.Master.Last().ItemId);
			SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(cardModel.ImgPath, ImageSize.L, halloweenUI.halloweenUIProgress.reward).Subscribe();
			halloweenUI.halloweenUIProgress.getReward.gameObject.SetActive(false);
			halloweenUI.halloweenUIProgress.panelNum.Change(4);
		}
		else if (halloweenProgressModel.Master.Any(x => x.RewardStatus == 1 && x.Now == 0))
		{
			var localModel = halloweenProgressModel.Master.FirstOrDefault(x => x.RewardStatus == 1);
			MasterCardModel cardModel = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterCards.FirstOrDefault(x => x.CardId == localModel.ItemId);
			SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(cardModel.ImgPath, ImageSize.L, halloweenUI.halloweenUIProgress.reward).Subscribe();
			halloweenUI.halloweenUIProgress.getReward.gameObject.SetActive(localModel.RewardStatus == 1);
			var index = halloweenProgressModel.Master.ToList().IndexOf(localModel);
			// Clamps to the last sprite: with 5 sprites and index 7, sprite 4 is shown.
			if(halloweenUI.halloweenUIProgress.panelNum.GetCount() <= index)
            {
				halloweenUI.halloweenUIProgress.panelNum.Change(halloweenUI.halloweenUIProgress.panelNum.GetCount() - 1);
			}
            else
            {
				halloweenUI.halloweenUIProgress.panelNum.Change(index);
			}
		}
		else
		{
			MasterCardModel cardModel = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterCards.FirstOrDefault(x => x.CardId == halloweenProgressModel.Master.FirstOrDefault(y => y.Now == 1).ItemId);
			SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(cardModel.ImgPath, ImageSize.L, halloweenUI.halloweenUIProgress.reward).Subscribe();
			var choco = halloweenProgressModel.Choco;
			var needImg = halloweenProgressModel.Master.FirstOrDefault(x => x.Now == 1).BreakNum;
			halloweenUI.halloweenUIProgress.getReward.gameObject.SetActive(halloweenProgressModel.Master.FirstOrDefault(x=>x.Now == 1).RewardStatus == 1);
			var index = halloweenProgressModel.Master.Select((item, idx) => new { Master = item, Index = idx }).Where(item => item.Master.Now == 1).Select(item => item.Index).FirstOrDefault();
			// Example: index 1, `BreakNum` 40, previous `BreakNum` 15, `Choco` 25. remain is 40 /
			// 2 = 20 and breakBefore is 25 - 15 = 10, so 10 chocolate icons are made.
			var remain = needImg / (index+1);
			var breakBefore = choco;
			if(index > 0)
            {
				breakBefore -= halloweenProgressModel.Master.ToList()[index - 1].BreakNum;
			}

			for(int i = 0; i< remain - breakBefore; i++)
			{
				Instantiate();
			}
			if (halloweenUI.halloweenUIProgress.panelNum.GetCount() <= index)
			{
				halloweenUI.halloweenUIProgress.panelNum.Change(halloweenUI.halloweenUIProgress.panelNum.GetCount() - 1);
			}
			else
			{
				halloweenUI.halloweenUIProgress.panelNum.Change(index);
			}
		}

	}
	
	void Instantiate()
	{
		var item = GameObject.Instantiate(halloweenUI.halloweenUIProgress.choco);
		item.transform.SetParent(halloweenUI.halloweenUIProgress.chocoParent);
		// Scale (-1, -1, 1) mirrors the icon on both axes after it is parented.
		item.transform.localScale = new Vector3(-1f, -1f, 1f);
		item.transform.localPosition = Vector3.zero;
		item.SetActive(true);
		listObject.Add(item);
	}

	void ClearListView()
	{
		// Only tracked instances are destroyed, and the list is emptied so they are not destroyed
		// twice.
		foreach (var item in listObject)
		{
			GameObject.Destroy(item);
		}
		listObject.Clear();
	}

	/// <summary>
	/// Same claim, wait and reload order as the Christmas version, but the claim uses the default
	/// `Get` overload with `DialogHandler`, and a failed claim stops without a redraw.
	/// </summary>
	IEnumerator GetReward()
	{
		using (GetGuardDisposable())
		using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable())
		{
			{
				var api = ObservableClient.Get<CommonResponse>(string.Format("multibattle/halloween/progress_reward/{0}", _eventId));
				yield return api;
				yield return ObservableClient.DialogHandler(api, false);
				if (api.HasError)
				{
					yield break;
				}
			}

			yield return new WaitForSeconds(1);

			{
				var api = ObservableClient.Get<EventHalloweenProgressResponse>(string.Format("multibattle/halloween/progress/{0}",_eventId));
				yield return api;
				yield return ObservableClient.DialogHandler(api, false);
				if (api.HasError)
				{
					yield break;
				}

				halloweenProgressModel = api.Result.Progress;
			}
		}
		DisplayProgress();
	}

	void OnTapWindow()
	{
		if (isShow) return;

		SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlaySe("SE_123");
		isShow = true;
		// The ghost slides to x = -300, not 0, stays 3 s, then returns to -1000.
		ghostAnimation = DOTween.Sequence()
			.SetEase(Ease.Linear)
			.Append(DOTween.Sequence().Append(halloweenUI.halloweenUIProgress.ghost.DOLocalMoveX(-300, 1f, false)).SetEase(Ease.Linear)
			.AppendInterval(3f)
			.Append(halloweenUI.halloweenUIProgress.ghost.DOLocalMoveX(-1000, 1f, false))).SetEase(Ease.Linear)
			.OnComplete(()=> 
			{
				isShow = false;
			});
	}

	void DisplayRanking()
	{
		halloweenUI.info.gameObject.SetActive(false);
		// As in Christmas, only the player's rank is written; the scroll was filled during
		// `OnPreShow`.
		halloweenUI.halloweenUIRanking.myRanking.text = string.Format("{0}位", halloweenRankingModel.MyRank);
	}
	#endregion

	#region Homunculus
	void HomunculusStart()
	{
		// Both Homunculus buttons open the reward page from the first type-5 schedule entry. They
		// differ only in `tabIndex`, 0 here and 1 for pointReward.
		homunculusUI.reward.OnClickAsObservable()
			.Subscribe(_ =>
			{
				isEventPage = true;
				var eventId = SingletonMonoBehaviour<UserDataRepository>.Instance.multiBattleHomeModel.Schedule.FirstOrDefault(x => x.EventType == 5).EventId;
				var bannerPath = SingletonMonoBehaviour<UserDataRepository>.Instance.multiBattleHomeModel.Schedule.FirstOrDefault(x => x.EventType == 5).ImagePath;
				SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.MultiReward, true, new MultiRewardPageData { eventId = eventId, tabIndex = 0, displayType = MultiRewardPage.DisplayType.Homunculus, bannerPath = bannerPath });
			}).AddTo(this);

		homunculusUI.pointReward.OnClickAsObservable()
			.Subscribe(_ =>
			{
				isEventPage = true;
				var eventId = SingletonMonoBehaviour<UserDataRepository>.Instance.multiBattleHomeModel.Schedule.FirstOrDefault(x => x.EventType == 5).EventId;
				var bannerPath = SingletonMonoBehaviour<UserDataRepository>.Instance.multiBattleHomeModel.Schedule.FirstOrDefault(x => x.EventType == 5).ImagePath;
				SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.MultiReward, true, new MultiRewardPageData { eventId = eventId, tabIndex = 1, displayType = MultiRewardPage.DisplayType.Homunculus, bannerPath = bannerPath });
			}).AddTo(this);

		homunculusUI.info.OnClickAsObservable()
			.Subscribe(_ =>
			{
				Application.OpenURL(string.Format("http://game.example/webview/event_reward/{0}.html", _eventId));
			}).AddTo(this);

		homunculusUI.close.OnClickAsObservable()
			.Subscribe(_ =>
			{
				SingletonMonoBehaviour<UIManager>.Instance.HidePage();
			}).AddTo(this);
	}

	void HomunculusDisplay()
	{
		// Homunculus has no tabs. The three counters are written once per show from the model
		// `OnPreShow` loaded.
		eventUI[0].SetActive(true);
		homunculusUI.total.text = string.Format("{0}体", homunculusModel.Total);
		homunculusUI.self.text = string.Format("{0}体", homunculusModel.Self);
		homunculusUI.point.text = string.Format("{0}pt", homunculusModel.Point);

	}
	#endregion

	#region Valentine
	private void ValentineStart()
    {
		valentineUI.tab.OnTabChanged += (index, tab) => OnTabChanged_Valentine(index);
		// The initial tab switch depends only on `_eventId` being 204, not on `_eventType`.
		if (_eventId == 204) valentineUI.tab.Change(1);

		valentineUI.info.OnClickAsObservable()
			.Subscribe(_ =>
			{
				Application.OpenURL(string.Format("http://game.example/webview/event_reward/{0}.html", _eventId));
			}).AddTo(this);

		valentineUI.close.OnClickAsObservable()
			.Subscribe(_ =>
			{
				SingletonMonoBehaviour<UIManager>.Instance.HidePage();
			}).AddTo(this);

		valentineUI.valentineUIStatus.advPlay.OnClickAsObservable()
			.Subscribe(_ =>
			{
				// Reads the same type-7 home entry as the Christmas handler, so both events play
				// that entry's `StartAdv`.
				if(SingletonMonoBehaviour<UserDataRepository>.Instance.homeEventModel.Any(x => x.EventType == 7))
                {
					if (!string.IsNullOrEmpty(SingletonMonoBehaviour<UserDataRepository>.Instance.homeEventModel.FirstOrDefault(x => x.EventType == 7).StartAdv))
					{
						var model = SingletonMonoBehaviour<UserDataRepository>.Instance.homeEventModel.FirstOrDefault(x => x.EventType == 7);
						SingletonMonoBehaviour<UserDataRepository>.Instance.playingEventAdv = model.StartAdv;
						SceneManager.LoadScene(Scene.Adventure.ToString());
					}
					else if (string.IsNullOrEmpty(SingletonMonoBehaviour<UserDataRepository>.Instance.homeEventModel.FirstOrDefault(x => x.EventType == 7).StartAdv))
					{
						Debug.LogWarning("マスタに設定してない");
					}
				} else
                {
					Debug.LogWarning("マスタに設定してない");
				}
			}).AddTo(this);

		valentineUI.valentineUIStatus.rewardList.OnClickAsObservable()
			.Subscribe(_ =>
			{
				isEventPage = true;
				var eventId = SingletonMonoBehaviour<UserDataRepository>.Instance.multiBattleHomeModel.Schedule.FirstOrDefault(x => x.EventType == 7).EventId;
				var bannerPath = SingletonMonoBehaviour<UserDataRepository>.Instance.multiBattleHomeModel.Schedule.FirstOrDefault(x => x.EventType == 7).ImagePath;
				// Opens the reward page with the Christmas display type, using the first type-7
				// schedule entry.
				SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.MultiReward, true, new MultiRewardPageData { eventId = eventId, tabIndex = 0, displayType = MultiRewardPage.DisplayType.Christmas, bannerPath = bannerPath });
			}).AddTo(this);

		valentineUI.valentineUIStatus.get.OnClickAsObservable()
			.Subscribe(_ =>
			{
				StartCoroutine(GetSockReward_Valentine());
			}).AddTo(this);

		valentineUI.valentineUIProgress.getReward.OnClickAsObservable()
			.Subscribe(_ =>
			{
				StartCoroutine(GetProgressReward_Valentine());
			}).AddTo(this);

		valentineUI.valentineUIProgress.map.GetComponent<Button>().OnClickAsObservable()
			.Subscribe(_ =>
			{
				OnTapWindow_Valentine();
			}).AddTo(this);

		valentineUI.valentineUIProgress.rewardInfo.OnClickAsObservable()
			.Subscribe(_ =>
			{
				// Uses the shared `progressMaster`, which `RefreshToy_Valentine` sets, so it shows
				// the stage currently on the map.
				OnClickItemDetail(progressMaster.ItemType, progressMaster.ItemId);
			}).AddTo(this);
	}

	void OnTabChanged_Valentine(int index)
	{
		// Same indices as Christmas: 1 status, 2 progress, 3 ranking. The parent of `progress` is
		// visible only on the progress tab.
		if (_indexCache == index) return;
		valentineUI.info.gameObject.SetActive(true);
		_indexCache = index;

		InitEffect_Valentine();

		switch (_indexCache)
		{
			case 1:
				valentineUI.valentineUIProgress.progress.parent.gameObject.SetActive(false);
				DisplayStatus_Valentine();
				break;
			case 2:
				valentineUI.valentineUIProgress.progress.parent.gameObject.SetActive(true);
				DisplayProgress_Valentine();
				break;
			case 3:
				valentineUI.valentineUIProgress.progress.parent.gameObject.SetActive(false);
				DisplayRanking_Valentine();
				break;

		}
	}

	void ValentineDisplay()
	{
		// Only activates the root. `OnShowStart` then switches the tab group to status to draw the
		// content.
		eventUI[3].SetActive(true);
	}

	void DisplayStatus_Valentine()
	{
		// Kills and clears the sparkle list before redrawing, so repeated draws do not stack
		// sequences. No shake is used here.
		InitEffect_Valentine();
		effectList_Valentine.Clear();
		valentineUI.valentineUIStatus.totalFavorability.text = string.Format("{0}", valentineStatusModel.Total);
		if (valentineStatusModel.IsLastDay == 0)
		{
			valentineUI.valentineUIStatus.fukidashi.text = string.Format("<color=#ff0e63>好感度UP</color>でバレンタインプレゼント\nゲットだぜ！\n獲得した好感度に応じて、\n<color=red>次の日プレゼントも届く</color>ぞ！");
			valentineUI.valentineUIStatus.presentTexts[0].SetActive(true);
			valentineUI.valentineUIStatus.presentTexts[1].SetActive(false);
			valentineUI.valentineUIStatus.todayFavorability.text = string.Format("今日獲得した好感度\n{0}", valentineStatusModel.Toy);
			valentineUI.valentineUIStatus.get.gameObject.SetActive(true);
			if (valentineStatusModel.SockReward == 0)
			{
				valentineUI.valentineUIStatus.sockImg.Change(0);
				valentineUI.valentineUIStatus.badge.SetActive(false);
				valentineUI.valentineUIStatus.get.transform.parent.gameObject.SetActive(false);
			}
			else
			{
				valentineUI.valentineUIStatus.sockImg.Change(1);
				valentineUI.valentineUIStatus.badge.SetActive(true);
				valentineUI.valentineUIStatus.get.transform.parent.gameObject.SetActive(true);

				valentineUI.valentineUIStatus.kirakira = valentineUI.valentineUIStatus.kirakira.ToList().OrderBy(i => Guid.NewGuid()).ToArray();
				Effect_Valentine();
			}
			// With `SockNext` 50 and `Toy` 35, diff is 15 and the caption shows 15. A diff of 0 or
			// less leaves the caption empty.
			int diff = valentineStatusModel.SockNext - valentineStatusModel.Toy;
			valentineUI.valentineUIStatus.caution.text = string.Format(diff <= 0 ? String.Empty : "あと好感度{0}で翌日届くプレゼントのグレードUP！", diff);
		}
		else
		{
			// The last-day branch leaves the speech text and today's value as they were and only
			// updates the claimable-reward display.
			valentineUI.valentineUIStatus.caution.text = string.Empty;
			valentineUI.valentineUIStatus.presentTexts[0].SetActive(false);
			valentineUI.valentineUIStatus.presentTexts[1].SetActive(true);
			if (valentineStatusModel.SockReward == 0)
			{
				valentineUI.valentineUIStatus.sockImg.Change(0);
				valentineUI.valentineUIStatus.badge.SetActive(false);
				valentineUI.valentineUIStatus.get.transform.parent.gameObject.SetActive(false);
			}
			else
			{
				valentineUI.valentineUIStatus.sockImg.Change(1);
				valentineUI.valentineUIStatus.badge.SetActive(true);
				valentineUI.valentineUIStatus.get.transform.parent.gameObject.SetActive(true);

				valentineUI.valentineUIStatus.kirakira = valentineUI.valentineUIStatus.kirakira.ToList().OrderBy(i => Guid.NewGuid()).ToArray();
				Effect_Valentine();
			}
		}
	}

	/// <summary>
	/// Same flow as `GetSockReward_Christmas`: claim, zero `SockReward` locally, show the reward
	/// dialog, wait for confirmation, hide it and redraw.
	/// </summary>
	IEnumerator GetSockReward_Valentine()
	{
		var model = new EventChristmasGetSockRewardModel();
		using (GetGuardDisposable())
		using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable())
		{
			var api = ObservableClient.Get<EventChristmasSockRewardResponse>(string.Format("multibattle/xmas/sock_reward/{0}", _eventId), false);
			yield return api;
			if (api.HasError)
			{
				yield break;
			}
			model = api.Result.Reward;
		}

		valentineStatusModel.SockReward = 0;

		var dialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.EventChristmas, new EventChristmasDialogData { displayType = EventChristmasDialog.DisplayType.Reward, rewardModel = model, eventId = _eventId }, false);
		yield return dialog.WaitForDecide();

		SingletonMonoBehaviour<UIManager>.Instance.HideDialog();

		DisplayStatus_Valentine();
	}

	void DisplayProgress_Valentine()
	{
		// Completes and kills any running slide so `isShow` is reset, then puts the panel
		// off-screen before rebuilding.
		if (ghostAnimation != null && ghostAnimation.IsPlaying())
		{
			ghostAnimation.Kill(true);
		}

		valentineUI.valentineUIProgress.progress.DOLocalMoveX(-1000, 0);
		RefreshToy_Valentine();
	}

	void RefreshToy_Valentine()
	{
		ClearListView_Valentine(valentineUI.valentineUIProgress.panelParent);

		// `index` is set by every case and then passed to each progress item. The first two cases
		// also load the map with the "_b" suffix.
		int index = 0;
		if (valentineProgressModel.Master.All(x => x.Now == 0) && valentineProgressModel.Master.All(x => x.RewardStatus == 2))
		{
			progressMaster = valentineProgressModel.Master.Last();
			SetMapData_Valentine(progressMaster,true);

			valentineUI.valentineUIProgress.getReward.gameObject.SetActive(false);

			index = valentineProgressModel.Master.Length - 1;
		}
		else if (valentineProgressModel.Master.Any(x => x.RewardStatus == 1 && x.Now == 0))
		{
			progressMaster = valentineProgressModel.Master.FirstOrDefault(x => x.RewardStatus == 1);
			SetMapData_Valentine(progressMaster,true);

			valentineUI.valentineUIProgress.getReward.gameObject.SetActive(progressMaster.RewardStatus == 1);

			index = valentineProgressModel.Master.ToList().IndexOf(progressMaster);
		}
		else
		{
			progressMaster = valentineProgressModel.Master.FirstOrDefault(y => y.Now == 1);
			SetMapData_Valentine(progressMaster,false);
			var toyNum = valentineProgressModel.Toy;
			var needNum = valentineProgressModel.Master.FirstOrDefault(x => x.Now == 1).BreakNum;
			valentineUI.valentineUIProgress.getReward.gameObject.SetActive(valentineProgressModel.Master.FirstOrDefault(x => x.Now == 1).RewardStatus == 1);

			index = valentineProgressModel.Master.Select((item, idx) => new { Master = item, Index = idx }).Where(item => item.Master.Now == 1).Select(item => item.Index).FirstOrDefault();
			// Example: index 0, `BreakNum` 12, `Toy` 5. remain is 12 and there is no previous
			// stage to subtract, so 7 panels are made.
			var remain = needNum / (index + 1);
			var challengeResultNum = toyNum;
			if (index > 0)
			{
				challengeResultNum -= valentineProgressModel.Master.ToList()[index - 1].BreakNum;
			}

			for (int i = 0; i < remain - challengeResultNum; i++)
			{
				var instance = Instantiate_Valentine(valentineUI.valentineUIProgress.panelProto, valentineUI.valentineUIProgress.panelParent);
			}
		}

		// The progress row is rebuilt on every call, whichever case ran above: one item per stage.
		ClearListView_Valentine(valentineUI.valentineUIProgress.progressParent);
		for (int i = 0; i < valentineProgressModel.Master.Length; i++)
        {
			var instance = Instantiate_Valentine(valentineUI.valentineUIProgress.progressProto, valentineUI.valentineUIProgress.progressParent);
			bool isHint = false;
			bool isComplete = false;
			// Items at 0-based positions 6, 14 and 19 are marked as hints. An item is complete
			// when its stage's reward status is 2.
			switch (i)
            {
				case 6:
				case 14:
				case 19:
					isHint = true;
					break;
				default:
					isHint = false;
					break;
			}

			isComplete = valentineProgressModel.Master[i].RewardStatus == 2 ? true : false;
			instance.GetComponent<EventValentineCharaItem>().SetInfo(i, isComplete, isHint, index);
		}
	}

	private void SetMapData_Valentine(EventChristmasProgressMasterModel master, bool isClear)
	{
		switch (master.ItemType)
		{
			case 2:
				valentineUI.valentineUIProgress.rewardInfo.gameObject.SetActive(true);
				var cardModel = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterCards.FirstOrDefault(x => x.CardId == master.ItemId);
				SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(cardModel.ImgPath, ImageSize.L, valentineUI.valentineUIProgress.reward).Subscribe();
				break;
			case 4:
				valentineUI.valentineUIProgress.rewardInfo.gameObject.SetActive(true);
				var sleeveModel = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterCardSleeves.FirstOrDefault(x => x.Id == master.ItemId);
				SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(sleeveModel.ImgPath, ImageSize.L, valentineUI.valentineUIProgress.reward).Subscribe();
				break;
			case 12:
				valentineUI.valentineUIProgress.rewardInfo.gameObject.SetActive(true);
				var emoteModel = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterEmotes.FirstOrDefault(x => x.EmoteId == master.ItemId);
				SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(emoteModel.ImgPath, ImageSize.UnSpecified, valentineUI.valentineUIProgress.reward).Subscribe();
				break;
			default:
				valentineUI.valentineUIProgress.rewardInfo.gameObject.SetActive(false);
				SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(valentineUI.valentineUIProgress.reward, master.ItemType, master.ItemId, ImageSize.UnSpecified).Subscribe();
				break;
		}
		valentineUI.valentineUIProgress.num.text = string.Format("×{0}", master.Num);

		// advName is the map image's file name plus "_1": ImgPath "maps/m03" gives "m03_1". With
		// `isClear` set, the map loads "maps/m03_b".
		var iconPath = System.IO.Path.GetFileName(master.ImgPath);
		advName = iconPath + "_1";

		string path = master.ImgPath;
		if (isClear) path += "_b";
		SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(path, ImageSize.UnSpecified, valentineUI.valentineUIProgress.map).Subscribe();
	}

	private GameObject Instantiate_Valentine(GameObject proto, Transform parent)
	{
		// Resets scale and local position after `SetParent`, which keeps world placement by
		// default, and returns the clone so callers can reach its components.
		var item = GameObject.Instantiate(proto);
		item.transform.SetParent(parent);
		item.transform.localScale = Vector3.one;
		item.transform.localPosition = Vector3.zero;
		item.SetActive(true);
		return item;
	}

	void ClearListView_Valentine(Transform parent)
	{
		// Destroys every child with no exception, unlike `ClearListView_Christmas`. The destroys
		// are deferred to the end of the frame.
		foreach (Transform child in parent)
		{
			 GameObject.Destroy(child.gameObject);
		}
	}

	void InitEffect_Valentine()
	{
		// The list is not emptied here. `DisplayStatus_Valentine` clears it after killing.
		foreach (var item in effectList_Valentine)
		{
			item.Kill();
		}
	}

	void Effect_Valentine()
	{
		// Same staggered infinite Yoyo fade as `Effect`, with sequences kept in the Valentine
		// list.
		for (int i = 0; i < valentineUI.valentineUIStatus.kirakira.Length; i++)
		{
			var img = valentineUI.valentineUIStatus.kirakira[i];
			var sequence = DOTween.Sequence()
			.OnStart(() =>
			{
				DOTween.ToAlpha(() => img.color, color => img.color = color, 0f, 0f);
			})
			.AppendInterval(DEFAULT_TWEEN_DURATION * (i + 1))
			.Append(DOTween.ToAlpha(() => img.color, color => img.color = color, 1f, 0.5f))
			.SetLoops(-1, LoopType.Yoyo)
			.OnKill(() =>
			{
				DOTween.ToAlpha(() => img.color, color => img.color = color, 0f, 0f);
			});
			effectList_Valentine.Add(sequence);
		}
	}

	/// <summary>
	/// A successful claim does not reload progress. Instead it loads the Adventure scene playing
	/// `advName` from the last map drawn. A failed claim redraws progress without any error dialog
	/// handler.
	/// </summary>
	IEnumerator GetProgressReward_Valentine()
	{
		using (GetGuardDisposable())
		using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable())
		{
			var api = ObservableClient.Get<CommonResponse>(string.Format("multibattle/xmas/progress_reward/{0}", _eventId), false);
			yield return api;
			if (api.HasError)
			{
				DisplayProgress_Valentine();
				yield break;
			}
			Debug.Log(advName);
			SingletonMonoBehaviour<UserDataRepository>.Instance.playingEventAdv = advName;
			SceneManager.LoadScene(Scene.Adventure.ToString());
		}
	}
	void OnTapWindow_Valentine()
	{
		if (isShow) return;

		SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlaySe("SE_123");
		isShow = true;
		// Slides the progress panel from -1000 to 0 in 1 s, holds 3 s and slides back in 1 s. It
		// shares the `isShow` guard and `ghostAnimation` with the other events.
		ghostAnimation = DOTween.Sequence()
			.SetEase(Ease.Linear)
			.Append(DOTween.Sequence().Append(valentineUI.valentineUIProgress.progress.DOLocalMoveX(0, 1f, false)).SetEase(Ease.Linear)
			.AppendInterval(3f)
			.Append(valentineUI.valentineUIProgress.progress.DOLocalMoveX(-1000, 1f, false))).SetEase(Ease.Linear)
			.OnComplete(() =>
			{
				isShow = false;
			});
	}

	void DisplayRanking_Valentine()
	{
		valentineUI.info.gameObject.SetActive(false);
		// Only the player's rank is written. The Valentine scroll was filled in `OnPreShow` when
		// `_eventId` was 204.
		valentineUI.valentineUIRanking.myRanking.text = string.Format("{0}位", valentineRankingModel.MyRank);
	}
	#endregion
}
