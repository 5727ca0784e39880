/*
 * Shows the reward lists for rank matches and for the Homunculus, Halloween and Christmas events
 * on one page with two tabs. SetReceivableData supplies a MultiRewardPageData that every later
 * step reads. OnPreShow fetches that type's rewards from the server, groups entries that share a
 * Min/Max range into RewardListModel rows and stores them on the UserDataRepository singleton.
 * OnShowStart sets tab labels, sprites and the starting tab, and each tab change sends the page to
 * a per-type Refresh method that builds rows from the stored data. OnHideStart removes the rows
 * and restores the background unless the page was left through the back button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using GameUtil;

public class MultiRewardPage : PagePresenter, IRightNavigationParts, IHelpParts, ILowerSubTitleParts, IBackButton, IBgEffect, IDataReceiver
{
	/// <summary>
	/// The numeric value of each member is used as an index into _tabOn, _tabOff and the
	/// sprite-switch states in OnShowStart, so reordering members changes which sprites each type
	/// gets.
	/// </summary>
	public enum DisplayType
	{
		/// <summary>
		/// ランクマ報酬
		/// </summary>
		RankMatch,
		/// <summary>
		/// ホムンクルス
		/// </summary>
		Homunculus,
		/// <summary>
		/// ハロウィン
		/// </summary>
		Halloween,
		/// <summary>
		/// クリスマス
		/// </summary>
		Christmas,
	}
	/// <summary>
	/// Raises OnTabChanged with the selected index; index 0 is the left tab and any other index is
	/// treated as the right tab by every Refresh method.
	/// </summary>
	[SerializeField]
	UI_TabGroup _tab;

	/// <summary>
	/// Virtual list for the right tab of RankMatch, Homunculus and Halloween; its item count is set
	/// through RefreshItems and reset to zero on hide.
	/// </summary>
	[SerializeField]
	InfiniteScrollEx _scrollPointReward;

	[SerializeField]
	InfiniteScrollEx _scrollRankReward;

	/// <summary>
	/// Shows how many points are still needed for the next unclaimed point reward; Halloween
	/// centres it, so OnShowStart resets it to right alignment.
	/// </summary>
	[SerializeField]
	Text _nextPoint;

	[SerializeField]
	Button _bannerBtn;

	[SerializeField]
	Image _banner;

	/// <summary>
	/// Row template cloned into _rewardParent for both rank-match ranking rows and title rows.
	/// </summary>
	[SerializeField]
	GameObject _rewardProto;

	/// <summary>
	/// Holds the left-tab rows for every display type; a Refresh method treats any existing child
	/// as proof that the list is already built and returns early.
	/// </summary>
	[SerializeField]
	GameObject _rewardParent;

	/// <summary>
	/// Row template for the Homunculus total-defeat rewards.
	/// </summary>
	[SerializeField]
	GameObject _homuRewardProto;
	
	/// <summary>
	/// Row template for ranking rewards, used by both Halloween and Christmas.
	/// </summary>
	[SerializeField]
	GameObject _halloweenRankingRewardProto;

	/// <summary>
	/// クリスマス用のParent
	/// </summary>
	[SerializeField]
	GameObject _christmasRewardParent;

	/// <summary>
	/// クリスマス用のProto
	/// </summary>
	[SerializeField]
	GameObject _christmasRewardProto;

	/// <summary>
	/// リスト一覧
	/// </summary>
	[SerializeField]
	GameObject[] _rewardObj = null;

	/// <summary>
	/// Switch state is chosen by display type, and the tab label is the Text found among its
	/// children.
	/// </summary>
	[SerializeField]
	UI_SpriteSwitch _leftTabSwitch;

	[SerializeField]
	UI_SpriteSwitch _rightTabSwitch;

	[SerializeField]
	UI_SpriteSwitch _frameSwitch;

	/// <summary>
	/// Indexed by (int)displayType, so it needs an entry for every DisplayType member, and so does
	/// _tabOff.
	/// </summary>
	[SerializeField]
	Sprite[] _tabOn;

	[SerializeField]
	Sprite[] _tabOff;

	/// <summary>
	/// Assigned by SetReceivableData; the as cast leaves it null when other data is passed, and
	/// every later step dereferences it.
	/// </summary>
	[HideInInspector]
	public MultiRewardPageData _dataCache;

	/// <summary>
	/// Set to true only by OnBack and cleared on every show; while false, OnHideStart resets the
	/// event page type and the background.
	/// </summary>
	private bool isEventPage;

	/// <summary>
	/// caution, image and rewardFrame are changed only in the Christmas branch of OnShowStart.
	/// </summary>
	[Header("Christmas")]
	[SerializeField]
	private Text caution;

	[SerializeField]
	private Image image;

	[SerializeField]
	private UI_SpriteSwitch rewardFrame;

	/// <summary>
	/// Subscriptions are made once for the object's lifetime; the banner subscription is tied to
	/// gameObject through AddTo.
	/// </summary>
	private void Start()
	{
		_tab.OnTabChanged += (index, tab) =>
		{
			OnTabChanged(index);
		};

		// バナーボタンイベント
		_bannerBtn.OnClickAsObservable()
			.Subscribe(_=>
			{
				// Built at click time, so it uses the eventId of the data cached when the banner
				// is pressed, not when Start ran.
				var url = $"http://game.example/webview/event_reward/{_dataCache.eventId}.html";
				Application.OpenURL(url);
			})
			.AddTo(gameObject);
	}

	/// <summary>
	/// タブ切り替え
	/// </summary>
	/// <param name="index"></param>
	private void OnTabChanged(int index)
	{
		// Routes a tab index to the refresh for the current type; a value outside the four members
		// does nothing.
		switch (_dataCache.displayType)
		{
			case DisplayType.RankMatch:
				RefreshRankMatch(index);
				break;
			case DisplayType.Homunculus:
				RefreshHomunculus(index);
				break;
			case DisplayType.Halloween:
				RefreshHalloween(index);
				break;
			case DisplayType.Christmas:
				RefreshChristmas(index);
				break;
		}
	}
	
	/// <summary>
	/// リスト表示の初期化
	/// </summary>
	void ClearListView()
	{
		// 指定したボードを全部消す
		foreach (Transform obj in _rewardParent.transform)
			Destroy(obj.gameObject);

		// Christmas point rows go under their own parent, so both parents are emptied for the next
		// show to rebuild them.
		foreach (Transform obj in _christmasRewardParent.transform)
			Destroy(obj.gameObject);
	}

	#region PreShow
	bool showEventBg;
	/// <summary>
	/// Runs as a coroutine before the page shows, and each yield waits for one request to finish.
	/// All results are written into UserDataRepository, which the Refresh methods read later, so
	/// this must finish before OnShowStart.
	/// </summary>
	public override IEnumerator OnPreShow()
	{
		// デフォルトはマルチのほうを表示させる
		_rewardObj[0].SetActive(true);
		// _rewardObj[1] is the Christmas layout; the Christmas branch swaps these two back.
		_rewardObj[1].SetActive(false);

		switch (_dataCache.displayType)
		{
			case DisplayType.RankMatch:
			{
				// The point rewards are stored as the raw array; the Refresh methods later read
				// its Length and each entry's IsGet and Point.
				var pointRewardApi = ObservableClient.Get<MultiBattleRankMatchPointRewardResponse>(
					$"multibattle/rankmatch/point_reward/{_dataCache.eventId}");
				yield return pointRewardApi;
				SingletonMonoBehaviour<UserDataRepository>.Instance.rankMatchPointReward = pointRewardApi.Result.PointReward;

				var rankRewardApi = ObservableClient.Get<MultiBattleRankMatchRankRewardResponse>(
					$"multibattle/rankmatch/rank_reward/{_dataCache.eventId}");
				yield return rankRewardApi;

				{
					// ランキング
					var model = rankRewardApi.Result.RankReward.RankingReward;

					var list = new List<RewardListModel>();

					// 同じ報酬IDで順位が配列で戻ってくるので分割する
					var rankingMinMax = model.GroupBy(x => new { x.RankingMin, x.RankingMax });
					foreach (var x in rankingMinMax)
					{
						var tmp = new RewardListModel();
						tmp.Min = x.Key.RankingMin;
						tmp.Max = x.Key.RankingMax;

						var tmpList = new List<UserItemModel>();
						foreach (var i in x)
						{
							var tmpModel = new UserItemModel();
							tmpModel.ItemId = i.ItemId;
							tmpModel.ItemType = i.ItemType;
							tmpModel.ItemName = i.ItemName;
							tmpModel.Num = i.Num;
							tmpList.Add(tmpModel);
						}
						tmp.rewards = tmpList.ToArray();
						list.Add(tmp);
					}
					// Replaces any list left by an earlier event type.
					SingletonMonoBehaviour<UserDataRepository>.Instance.rankingRewardList = list;
				}

				{
					// 称号
					var model = rankRewardApi.Result.RankReward.TitleReward;

					var list = new List<RewardListModel>();

					// 同じ報酬IDで順位が配列で戻ってくるので分割する
					var rankingMinMax = model.GroupBy(x => new { x.HierarchyMin, x.HierarchyMax });
					foreach (var x in rankingMinMax)
					{
						var tmp = new RewardListModel();
						tmp.Min = x.Key.HierarchyMin;
						tmp.Max = x.Key.HierarchyMax;

						var tmpList = new List<UserItemModel>();
						foreach (var i in x)
						{
							var tmpModel = new UserItemModel();
							tmpModel.ItemId = i.ItemId;
							tmpModel.ItemType = i.ItemType;
							tmpModel.ItemName = i.ItemName;
							tmpModel.Num = i.Num;
							tmpList.Add(tmpModel);
						}
						tmp.rewards = tmpList.ToArray();
						list.Add(tmp);
					}
					SingletonMonoBehaviour<UserDataRepository>.Instance.titleRewardList = list;
				}


				// そのまんま入れる
				SingletonMonoBehaviour<UserDataRepository>.Instance.rankMatchRankReward = rankRewardApi.Result.RankReward;
			}
			break;
			case DisplayType.Homunculus:
			{
				var rewardApi = ObservableClient.Get<EventHomunculusRewardResponse>(
					$"multibattle/homunculus/reward/{_dataCache.eventId}");
				yield return rewardApi;
				// Homunculus stores its point rewards in the same rankMatchPointReward field, so
				// the right-tab logic in the Refresh methods can be shared.
				SingletonMonoBehaviour<UserDataRepository>.Instance.rankMatchPointReward = rewardApi.Result.Reward.PointReward;

				{
					// 全体撃退報酬
					var totalReward = rewardApi.Result.Reward.TotalReward;

					var totalRewardList = new List<RewardListModel>();

					// 同じ報酬IDで順位が配列で戻ってくるので分割する
					var query = totalReward.GroupBy(x => new { x.WinMin, x.WinMax });
					foreach (var x in query)
					{
						var tmp = new RewardListModel();
						tmp.Min = x.Key.WinMin;
						tmp.Max = x.Key.WinMax;

						var tmpList = new List<UserItemModel>();
						foreach (var i in x)
						{
							var tmpModel = new UserItemModel();
							tmpModel.ItemId = i.ItemId;
							tmpModel.ItemType = i.ItemType;
							tmpModel.ItemName = i.ItemName;
							tmpModel.Num = i.Num;
							tmpList.Add(tmpModel);
						}
						tmp.rewards = tmpList.ToArray();
						totalRewardList.Add(tmp);
					}

					SingletonMonoBehaviour<UserDataRepository>.Instance.totalRewardList = totalRewardList;
				}
			}
			break;
			case DisplayType.Halloween:
			{
				var rewardApi = ObservableClient.Get<EventHalloweenRewardResponse>(
					$"multibattle/halloween/reward/{_dataCache.eventId}");
				yield return rewardApi;
				// Halloween also reuses rankMatchPointReward for its right tab.
				SingletonMonoBehaviour<UserDataRepository>.Instance.rankMatchPointReward = rewardApi.Result.Reward.PointReward;

				{
					var model = rewardApi.Result.Reward.RankingReward;

					var list = new List<RewardListModel>();

					// 同じ報酬IDで順位が配列で戻ってくるので分割する
					var rankingMinMax = model.GroupBy(x => new { x.RankingMin, x.RankingMax });
					foreach (var x in rankingMinMax)
					{
						var tmp = new RewardListModel();
						tmp.Min = x.Key.RankingMin;
						tmp.Max = x.Key.RankingMax;

						var tmpList = new List<UserItemModel>();
						foreach (var i in x)
						{
							var tmpModel = new UserItemModel();
							tmpModel.ItemId = i.ItemId;
							tmpModel.ItemType = i.ItemType;
							tmpModel.ItemName = i.ItemName;
							tmpModel.Num = i.Num;
							tmpList.Add(tmpModel);
						}
						tmp.rewards = tmpList.ToArray();
						list.Add(tmp);
					}

					SingletonMonoBehaviour<UserDataRepository>.Instance.rankingRewardList = list;
				}
			}
				break;
			case DisplayType.Christmas:
				// The Christmas layout is switched on before its request, overriding the default
				// set above.
				_rewardObj[0].SetActive(false);
				_rewardObj[1].SetActive(true);

			{
				// ランキング報酬
				var rewardApi = ObservableClient.Get<EventChristmasRewardResponse>(
					$"multibattle/xmas/reward/{_dataCache.eventId}");
				yield return rewardApi;
				{
					// Christmas never writes rankMatchPointReward; its right tab is built from
					// eventChristmasSockRewardModel instead.
					var model = rewardApi.Result.Reward.RankingReward;

					var list = new List<RewardListModel>();

					// 同じ報酬IDで順位が配列で戻ってくるので分割する
					var rankingMinMax = model.GroupBy(x => new { x.RankingMin, x.RankingMax });
					foreach (var x in rankingMinMax)
					{
						var tmp = new RewardListModel();
						tmp.Min = x.Key.RankingMin;
						tmp.Max = x.Key.RankingMax;

						var tmpList = new List<UserItemModel>();
						foreach (var i in x)
						{
							var tmpModel = new UserItemModel();
							tmpModel.ItemId = i.ItemId;
							tmpModel.ItemType = i.ItemType;
							tmpModel.ItemName = i.ItemName;
							tmpModel.Num = i.Num;
							tmpList.Add(tmpModel);
						}
						tmp.rewards = tmpList.ToArray();
						list.Add(tmp);
					}

					SingletonMonoBehaviour<UserDataRepository>.Instance.rankingRewardList = list;
				}

				{
					var model = rewardApi.Result.Reward.PointReward;

					var list = new List<RewardListModel>();

					// 同じ報酬IDで順位が配列で戻ってくるので分割する
					var query = model
						.GroupBy(x => new { x.Min, x.Max });
					// Point rewards are grouped on the plain Min/Max pair into the same
					// RewardListModel shape as ranking rows.
					foreach (var x in query)
					{
						var tmp = new RewardListModel();
						tmp.Min = x.Key.Min;
						tmp.Max = x.Key.Max;

						var tmpList = new List<UserItemModel>();
						foreach (var i in x)
						{
							var tmpModel = new UserItemModel();
							tmpModel.ItemId = i.ItemId;
							tmpModel.ItemType = i.ItemType;
							tmpModel.ItemName = i.ItemName;
							tmpModel.Num = i.Num;
							tmpList.Add(tmpModel);
						}
						tmp.rewards = tmpList.ToArray();
						list.Add(tmp);
					}
					SingletonMonoBehaviour<UserDataRepository>.Instance.eventChristmasSockRewardModel = list;
				}
			}
				break;
		}
	}
	#endregion

	#region Show
	protected override void OnShowStart()
	{
		base.OnShowStart();

		// Removes rows from the last showing, because the Refresh methods skip building while
		// _rewardParent still has children.
		ClearListView();

		isEventPage = false;

		_nextPoint.alignment = TextAnchor.MiddleRight;

		// Subscribe with no handlers just starts the banner texture load into _banner.
		SingletonMonoBehaviour<AssetLoader>
			.Instance
			.SetTextureAsObservable(_dataCache.bannerPath, ImageSize.UnSpecified, _banner)
			.Subscribe();

		switch (_dataCache.displayType)
		{
			case DisplayType.RankMatch:
				_leftTabSwitch.GetComponentInChildren<Text>().text = "ランク別報酬";
				_rightTabSwitch.GetComponentInChildren<Text>().text = "ポイント達成報酬";
				break;
			case DisplayType.Homunculus:
				_leftTabSwitch.GetComponentInChildren<Text>().text = "全体撃退報酬";
				_rightTabSwitch.GetComponentInChildren<Text>().text = "ポイント達成報酬";
				break;
			case DisplayType.Halloween:
				_leftTabSwitch.GetComponentInChildren<Text>().text = "ランキング報酬";
				_rightTabSwitch.GetComponentInChildren<Text>().text = "キャンディ総数報酬";
				break;
			case DisplayType.Christmas:
				_leftTabSwitch.GetComponentInChildren<Text>().text = "ランキング報酬";
				// Event 204 gets its own label, caution text and centring, hides image and uses
				// frame state 1; every other Christmas event uses frame state 0 and shows image.
				if (_dataCache.eventId == 204)
				{
					_rightTabSwitch.GetComponentInChildren<Text>().text = "げたばこプレゼント";
					caution.text = $"前日に獲得した好感度数に応じて、\nげたばこに<color=red>ランダムで一つ</color>プレゼントが届くよ！";
					caution.alignment = TextAnchor.MiddleCenter;
					image.gameObject.SetActive(false);
					rewardFrame.Change(1);
				}
				else
				{
					_rightTabSwitch.GetComponentInChildren<Text>().text = "くつしたプレゼント";
					caution.text = $"前日に用意したおもちゃの数に応じて、\nくつしたに<color=red>ランダムで一つ</color>プレゼントが届くよ!";
					caution.alignment = TextAnchor.MiddleLeft;
					image.gameObject.SetActive(true);
					rewardFrame.Change(0);
				}
				break;
		}

		// 色変えていく
		_frameSwitch.Change((int)_dataCache.displayType);
		// Tab and frame colours follow the display type through its numeric value.
		_leftTabSwitch.Change((int)_dataCache.displayType);
		_rightTabSwitch.Change((int)_dataCache.displayType);

		// The tab on/off sprites are swapped per type, so UI_Tab draws the selection in that
		// type's colours.
		_leftTabSwitch.GetComponent<UI_Tab>()._onSprite = _tabOn[(int)_dataCache.displayType];
		_leftTabSwitch.GetComponent<UI_Tab>()._offSprite = _tabOff[(int)_dataCache.displayType];
		_rightTabSwitch.GetComponent<UI_Tab>()._onSprite = _tabOn[(int)_dataCache.displayType];
		_rightTabSwitch.GetComponent<UI_Tab>()._offSprite = _tabOff[(int)_dataCache.displayType];;

		// OnTabChanged is called directly so the cached tab's list is built here; if Change also
		// raises the event, the child-count guards keep left-tab rows from being added twice.
		_tab.Change(_dataCache.tabIndex);
		OnTabChanged(_dataCache.tabIndex);
	}
	#endregion

	#region Hide
	/// <summary>
	/// Empties the rows and the virtual list so no stale rows appear for a different type on the
	/// next show.
	/// </summary>
	protected override void OnHideStart()
	{
		base.OnHideStart();

		ClearListView();
		_scrollPointReward.RefreshItems(0);

		if (!isEventPage)
		{
			// Only when the page was not left through OnBack, the event page type is reset and the
			// background shadow colour is taken from the table entry for the current PartnerId
			// before the cross-fade is run.
			SingletonMonoBehaviour<UserDataRepository>.Instance.isEventPageType = 0;

			SingletonMonoBehaviour<L2DCrossFade>.Instance.shadowcolor =
				(Color)BgEffectParts._shwdowColor[SingletonMonoBehaviour<UserDataRepository>.Instance.common.PartnerId];

			SingletonMonoBehaviour<L2DCrossFade>.Instance.CrossFadeDirect(false);
		}
	}
	#endregion

	#region GetTitle
	/// <summary>
	/// The three event types share the event title; rank matches and any unknown value get the
	/// multi title.
	/// </summary>
	public string GetTitle()
	{
		switch (_dataCache.displayType)
		{
			case DisplayType.RankMatch:
				return SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("Title_Multi");
			case DisplayType.Homunculus:
			case DisplayType.Halloween:
			case DisplayType.Christmas:
				return SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("Title_Event");
			default:
				return SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("Title_Multi");
		}
	}
	#endregion

	#region GetSubTitle
	/// <summary>
	/// Same split as GetTitle, applied to the subtitle keys.
	/// </summary>
	public string GetSubTitle()
	{
		switch (_dataCache.displayType)
		{
			case DisplayType.RankMatch:
				return SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("SubTitle_MatchRankReward");
			case DisplayType.Homunculus:
			case DisplayType.Halloween:
			case DisplayType.Christmas:
				return SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("SubTitle_EventReward");
			default:
				return SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("SubTitle_MatchRankReward");
		}
	}
	#endregion

	#region SubInterface
	/// <summary>
	/// Rank matches open a fixed help anchor; the event types open the reward page for the cached
	/// eventId.
	/// </summary>
	void IHelpParts.OnHelp()
	{
		switch (_dataCache.displayType)
		{
			case DisplayType.RankMatch:
				Application.OpenURL("http://game.example/webview/help/multi.html#sub02");
				break;
			case DisplayType.Homunculus:
			case DisplayType.Halloween:
			case DisplayType.Christmas:
				Application.OpenURL(string.Format("https://game.example/webview/event_reward/{0}.html", _dataCache.eventId));
				break;
		}
		
	}

	/// <summary>
	/// The flag is set before HidePage so the hide path started by it sees true and leaves the
	/// background alone.
	/// </summary>
	void IBackButton.OnBack()
	{
		isEventPage = true;
		SingletonMonoBehaviour<UIManager>.Instance.HidePage();
	}

	/// <summary>
	/// Background colour does not depend on display type.
	/// </summary>
	BgEffectParts.ColorCategory IBgEffect.GetBgColor()
	{
		return BgEffectParts.ColorCategory.Yellow;
	}

	void IDataReceiver.SetReceivableData(ReceivableDataBase data)
	{
		_dataCache = data as MultiRewardPageData;
	}
	#endregion

	#region Refresh
	/// <summary>
	/// クリスマスの報酬を更新
	/// </summary>
	/// <param name="index"></param>
	void RefreshChristmas(int index)
	{
		// 個人ランキング報酬
		if (index + 1 == 1)
		{
			// Left tab: built once per showing; ClearListView empties it again.
			if (_rewardParent.transform.childCount >= 1) return;

			// ハロウィンのProtoを使う
			var rankingRewardModels = SingletonMonoBehaviour<UserDataRepository>.Instance.rankingRewardList;
			// Reads the ranking list that the Christmas branch of OnPreShow stored, using the
			// Halloween row template.
			foreach (var rankingRewardModel in rankingRewardModels)
			{
				var obj = Instantiate(_halloweenRankingRewardProto);
				obj.transform.SetParent(_rewardParent.transform);
				obj.transform.localScale = Vector3.one;
				obj.transform.localPosition = Vector3.zero;
				obj.SetActive(true);
				obj.GetComponent<EventHalloweenRankingRewardItem>().UpdateRankingReward(rankingRewardModel);
			}
		}
		else
		{
			// ポイント報酬 クリスマスは拡張機能が使えんので素通り
			if (_christmasRewardParent.transform.childCount >= 1) return;

			// Rows are added straight under _christmasRewardParent rather than through the virtual
			// list, one per grouped Min/Max range.
			var pointRewardModels = SingletonMonoBehaviour<UserDataRepository>.Instance.eventChristmasSockRewardModel;
			foreach (var pointRewardModel in pointRewardModels)
			{
				var obj = Instantiate(_christmasRewardProto);
				obj.transform.SetParent(_christmasRewardParent.transform);
				obj.transform.localScale = Vector3.one;
				obj.transform.localPosition = Vector3.zero;
				obj.SetActive(true);
				obj.GetComponent<EventChristmasRewardItem>().UpdateReward(pointRewardModel);
			}
		}
	}

	/// <summary>
	/// ハロウィンの報酬を更新
	/// </summary>
	/// <param name="index"></param>
	void RefreshHalloween(int index)
	{
		// Only index 0 builds the ranking rows; every other index shows point rewards.
		if (index + 1 == 1)
		{
			if (_rewardParent.transform.childCount >= 1) return;

			var rankingRewardModels = SingletonMonoBehaviour<UserDataRepository>.Instance.rankingRewardList;
			foreach (var rankingRewardModel in rankingRewardModels)
			{
				var obj = Instantiate(_halloweenRankingRewardProto);
				obj.transform.SetParent(_rewardParent.transform);
				obj.transform.localScale = Vector3.one;
				obj.transform.localPosition = Vector3.zero;
				obj.SetActive(true);
				obj.GetComponent<EventHalloweenRankingRewardItem>().UpdateRankingReward(rankingRewardModel);
			}
		}
		else
		{
			// The virtual list gets one item per point reward, including ones already claimed.
			var rewardItemCount = SingletonMonoBehaviour<UserDataRepository>.Instance.rankMatchPointReward.Length;
			_scrollPointReward.RefreshItems(rewardItemCount);

			var openedCount = SingletonMonoBehaviour<UserDataRepository>.Instance.rankMatchPointReward.Where(r => r.IsGet).Count();
			// Scroll position 1 is used when at most one reward is claimed and 0 when all are
			// claimed. In between, the position comes from the row height and the five rows taken
			// by spacers. Example: 10 rewards with 4 claimed give barHeight 105×5 = 525, pos 105×3
			// = 315, position 1 − 315/525 = 0.4.
			if (openedCount <= 1)
			{
				_scrollPointReward.SetNotmalizedPosition(1);
			}
			else if (openedCount == rewardItemCount)
			{
				_scrollPointReward.SetNotmalizedPosition(0);
			}
			else
			{
				var itemHeight = 105.0f;
				var barHeight = itemHeight * (rewardItemCount - 5); // スペーサ分
				var pos = itemHeight * (openedCount - 1);
				var notmalizePos = 1.0f - (pos / barHeight);
				_scrollPointReward.SetNotmalizedPosition(notmalizePos);
			}

			// The first unclaimed entry in array order gives the target; when all are claimed,
			// FirstOrDefault returns 0.
			var nextPointValue = SingletonMonoBehaviour<UserDataRepository>.Instance.rankMatchPointReward
				.Where(r => !r.IsGet)
				.Select(r => r.Point)
				.FirstOrDefault();

			// Clamped at zero, so an all-claimed list or a score past the target shows 0. Example:
			// target 500 with 320 event points shows 180.
			var diff = nextPointValue - SingletonMonoBehaviour<UserDataRepository>.Instance.eventPoint;
			diff = diff < 0 ? 0 : diff;

			// Halloween counts candies and centres the text; OnShowStart restores right alignment.
			_nextPoint.text = $"<size=30>キャンディ {diff}個</size>";
			_nextPoint.alignment = TextAnchor.MiddleCenter;
		}
	}

	/// <summary>
	/// ホムンクルスの報酬を更新
	/// </summary>
	/// <param name="index"></param>
	void RefreshHomunculus(int index)
	{
		if (index + 1 == 1)
		{
			// Same build-once guard as the other left tabs, here filled from totalRewardList.
			if (_rewardParent.transform.childCount >= 1) return;

			var totalRewardModels = SingletonMonoBehaviour<UserDataRepository>.Instance.totalRewardList;
			foreach (var totalRewardModel in totalRewardModels)
			{
				var obj = Instantiate(_homuRewardProto);
				obj.transform.SetParent(_rewardParent.transform);
				obj.transform.localScale = Vector3.one;
				obj.transform.localPosition = Vector3.zero;
				obj.SetActive(true);
				obj.GetComponent<EventTotalRewardItem>().UpdateTotalReward(totalRewardModel);
			}
		}
		else
		{
			// Same scroll and remaining-point logic as Halloween, reading the shared
			// rankMatchPointReward array.
			var rewardItemCount = SingletonMonoBehaviour<UserDataRepository>.Instance.rankMatchPointReward.Length;
			_scrollPointReward.RefreshItems(rewardItemCount);

			var openedCount =
				SingletonMonoBehaviour<UserDataRepository>.Instance.rankMatchPointReward.Where(r => r.IsGet).Count();

            if (openedCount <= 1)
            {
                _scrollPointReward.SetNotmalizedPosition(1);
            }
            else if (openedCount == rewardItemCount)
            {
                _scrollPointReward.SetNotmalizedPosition(0);
            }
            else
            {
                var itemHeight = 105.0f;
                var barHeight = itemHeight * (rewardItemCount - 5); // スペーサ分
                var pos = itemHeight * (openedCount - 1);
                var notmalizePos = 1.0f - (pos / barHeight);
                _scrollPointReward.SetNotmalizedPosition(notmalizePos);
            }

			var nextPointValue = SingletonMonoBehaviour<UserDataRepository>.Instance.rankMatchPointReward
				.Where(r => !r.IsGet)
				.Select(r => r.Point)
				.FirstOrDefault();

			var diff = nextPointValue - SingletonMonoBehaviour<UserDataRepository>.Instance.eventPoint;
			diff = diff < 0 ? 0 : diff;

			// Homunculus shows the remaining amount in its own point unit and keeps the right
			// alignment.
			_nextPoint.text = $"{diff}<size=25> 月見pt</size>";
		}
	}

	/// <summary>
	/// ランクマ報酬を更新
	/// </summary>
	/// <param name="index"></param>
	void RefreshRankMatch(int index)
	{
		if (index + 1 == 1)
		{
			// Ranking rows are added first, then title rows, into the same parent, so titles
			// appear after all ranking ranges.
			if (_rewardParent.transform.childCount >= 1) return;

			var rankingRewardModels = SingletonMonoBehaviour<UserDataRepository>.Instance.rankingRewardList;
			foreach (var rankingRewardModel in rankingRewardModels)
			{
				var obj = Instantiate(_rewardProto);
				obj.transform.SetParent(_rewardParent.transform);
				obj.transform.localScale = Vector3.one;
				obj.transform.localPosition = Vector3.zero;
				obj.SetActive(true);
				obj.GetComponent<RankMatchRankRewardItem>().UpdateRankingReward(rankingRewardModel);
			}

			// Both row kinds use _rewardProto, and UpdateTitleReward fills it as a title row.
			var titltRewardModels = SingletonMonoBehaviour<UserDataRepository>.Instance.titleRewardList;
			foreach (var titltRewardModel in titltRewardModels)
			{
				var obj = Instantiate(_rewardProto);
				obj.transform.SetParent(_rewardParent.transform);
				obj.transform.localScale = Vector3.one;
				obj.transform.localPosition = Vector3.zero;
				obj.SetActive(true);
				obj.GetComponent<RankMatchRankRewardItem>().UpdateTitleReward(titltRewardModel);
			}
		}
		else
		{
			var rewardItemCount = SingletonMonoBehaviour<UserDataRepository>.Instance.rankMatchPointReward.Length;
			_scrollPointReward.RefreshItems(rewardItemCount);

			var openedCount = SingletonMonoBehaviour<UserDataRepository>.Instance.rankMatchPointReward.Where(r=>r.IsGet).Count();
			if (openedCount <= 1)
			{
				_scrollPointReward.SetNotmalizedPosition(1);
			}
			else if (openedCount == rewardItemCount)
			{
				_scrollPointReward.SetNotmalizedPosition(0);
			}
			else
			{
				var itemHeight = 105.0f;
				var barHeight = itemHeight * (rewardItemCount - 5); // スペーサ分
				var pos = itemHeight * (openedCount - 1);
				var notmalizePos = 1.0f - (pos / barHeight);
				_scrollPointReward.SetNotmalizedPosition(notmalizePos);
			}

			var nextPointValue = SingletonMonoBehaviour<UserDataRepository>.Instance.rankMatchPointReward
				.Where(r => !r.IsGet)
				.Select(r => r.Point)
				.FirstOrDefault();

			// Rank matches measure progress against rankMatchStatus.Point, not eventPoint as the
			// event types do.
			var diff = nextPointValue - SingletonMonoBehaviour<UserDataRepository>.Instance.rankMatchStatus.Point;
			diff = diff < 0 ? 0 : diff;

			_nextPoint.text = $"{diff}<size=25>pt</size>";
		}
	}
	#endregion
}
