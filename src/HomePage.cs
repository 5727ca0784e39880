/*
 * Runs the home screen: OnPreShow fetches common, login bonus, stone, home, splash banner, emote
 * and panel mission data into fields and the shared UserDataRepository, and OnShowStart then
 * starts DisplayTask, which reads those fields to chain the queued dialogs, the news fetch, any
 * event story and the panel mission cut-in. Start wires each button to a UIManager page or dialog,
 * while Awake keeps the panel button in step with the repository's panel missions. PlayerPrefs
 * holds day stamps and the id lists last seen, so news, mission and story notices appear only when
 * the server lists differ or a new local day begins. The banner carousel and the sliding notice
 * toasts are built from homeModel after it is loaded. When isDemo is set, OnPreShow loads nothing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UniRx;
using DG.Tweening;
using System.Text;
using System;
using BestHTTP;
using UnityEngine.Events;
using Data;
using Yields;
using Object = UnityEngine.Object;
using Unity.Linq;

public class HomePage : PagePresenter
{
	/// <summary>
	/// PlayerPrefs keys: NewsKey and ChristmasDialogKey hold the Unix seconds of the last day their
	/// dialog opened, LastNewsKey holds a JSON NewsList, the two story keys hold comma-separated
	/// ids, and PanelMissionKey moves 0 → 1 after the cut-in plays → 2 once every panel mission has
	/// State 4.
	/// </summary>
	private const string NewsKey = "OpenNewsTime";
	private const string LastNewsKey = "LastNewsList";
	private const string LastSoloStoriesKey = "LastSoloStoriesList";
	private const string LastPartnerStoriesKey = "LastPartnerStoriesList";
	private const string PanelMissionKey = "PanelMissionStatus";
	private const string ChristmasDialogKey = "ChristmasDialog";

	[SerializeField]
	private Button _notice;
	[SerializeField]
	private Button _present;
    [SerializeField]
    private Button _friend;
    [SerializeField]
	private Button _solo;
	[SerializeField]
	private Button _mission;
	[SerializeField]
	private Button _multi;
	[SerializeField]
	private Button _lesson;
	[SerializeField]
	private Button _stone;
	[SerializeField]
	private Button _store;
	[SerializeField]
	private Button _panel;
#pragma warning disable 0414
	[SerializeField]
	private Button _debug;
#pragma warning restore 0414
	[SerializeField]
	private Text _presentNum;
	[SerializeField]
	private Text _newsNum;
	[SerializeField]
	private Text _missionNum;
	[SerializeField]
	private Image _eventBadge;

	[SerializeField]
	private Image _cutIn;
	[SerializeField]
	private UI_ToggleOneButton _fullScreen;
	[SerializeField]
	private UI_FullScreenHelperBase[] _fullScreenComponents;
	[SerializeField]
	private UI_SpriteSwitch _spriteSwitch;

	[SerializeField]
	private PagingView _pagingView;
	[SerializeField]
	private GameObject _pageToggle;
	[SerializeField]
	private GameObject _pageParent;

	[SerializeField]
	private GameObject _notifyProto;
	[SerializeField]
	private GameObject _notifyParent;

	[SerializeField]
	private GameObject _missionNew;
	[SerializeField]
	private GameObject _cutinMask;

	/// <summary>
	/// When set, OnPreShow skips every server request and leaves the models as they are.
	/// </summary>
	[SerializeField]
	private bool isDemo = false;

	/// <summary>
	/// Banners active now, sorted by Priority; index n matches paging element n and the toggle
	/// named "PageElement" + n.
	/// </summary>
	public UserBannerModel[] model;
	/// <summary>
	/// Splash banners not yet shown; DisplayTask removes each one before showing it, and OnPreShow
	/// refetches only when this is null or empty.
	/// </summary>
	private UserBannerSplashModel[] bannerSplashModel;
	private UserLoginBonusModel[] loginBonusModel;
	private StonePopModel[] stonePopModel;
	private UserGetStoneModel[] getStoneModel;

	/// <summary>
	/// Replaced by the "home" response in OnPreShow; notices, badges, banners and events all read
	/// from it.
	/// </summary>
	private UserHomeModel homeModel = new UserHomeModel();
	/// <summary>
	/// Notification ids from the last GetNews response, used both for the unread badge and for the
	/// saved-list comparison.
	/// </summary>
	private List<int> newsIdList = new List<int>();

	/// <summary>
	/// Pending one-shot banner auto-advance; disposed before it is re-armed and when the page
	/// hides.
	/// </summary>
	private IDisposable timer;
	
	/// <summary>
	/// Reference point for GetUnixTime and GetDateTime.
	/// </summary>
	private DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);

	private void Awake()
	{
		// ObserveEveryValueChanged polls the repository array reference every frame, so each
		// reassignment, as in OnPreShow, re-runs this check.
		this.ObserveEveryValueChanged(_ => SingletonMonoBehaviour<UserDataRepository>.Instance.panelMIssionModel)
			.DistinctUntilChanged()
			.Subscribe(x =>
			{
				if (SingletonMonoBehaviour<UserDataRepository>.Instance.panelMIssionModel.Length > 0)
				{
					// An empty array would pass All, but the Length check above sends it to the
					// hiding branch instead. With states [4, 2] the button shows; with [4, 4] it
					// hides and stores 2, so OnPreShow stops requesting panel missions.
					if (!SingletonMonoBehaviour<UserDataRepository>.Instance.panelMIssionModel.All(m => m.State == 4))
					{
						_panel.gameObject.SetActive(true);
					}
					else
					{
						PlayerPrefs.SetInt(PanelMissionKey, 2);
						_panel.gameObject.SetActive(false);
					}
				}
				else
				{
					Debug.Log("依頼なし");
					_panel.gameObject.SetActive(false);
				}
			})
			.AddTo(gameObject);
	}

	private void Start()
	{
		// Each subscription is tied to this GameObject, so it ends when the object is destroyed.
		_notice.OnClickAsObservable().Subscribe(_ => StartCoroutine(OpenNews()))
			.AddTo(gameObject);

		_present.OnClickAsObservable().Subscribe(_ =>
		{
			SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.PresentBox, true);
		}).AddTo(gameObject);

		_solo.OnClickAsObservable().Subscribe(_ =>
		{
			SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.SoloTop, true);
		}).AddTo(gameObject);

		_friend.OnClickAsObservable().Subscribe(_ =>
		{
			SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.FriendTop, true);
		}).AddTo(gameObject);
		
		_mission.OnClickAsObservable().Subscribe(_ =>
		{
			// With the saved list cleared, the next DisplayNofity sees an empty list and shows the
			// mission notice again whenever NewMission is not empty.
			PlayerPrefs.DeleteKey("LastMissionID");
			SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.Mission, true);
		}).AddTo(gameObject);
		
		_multi.OnClickAsObservable().Subscribe(_ =>
		{
			// Level 5 is the multiplayer gate here, in the unlock notice of DisplayNofity and in
			// the sprite choice of OnShowStart.
			if (SingletonMonoBehaviour<UserDataRepository>.Instance.common.GetUserLevelMaster().Level >= 5)
			{
				SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.MultiTop, true);
			}
			else
			{
				StartCoroutine(ShowSingleDialog(string.Format("探偵団レベルが{0}になると解放されるよ！\nストーリーを進めてレベルを上げてね！", 5)));
			}
		}).AddTo(gameObject);

		// Assigned rather than subscribed, so this replaces any handler set earlier on the toggle.
		_fullScreen.OnToggleChanged = (arg0) =>
		{
			StartCoroutine(OnFullScreenTask(arg0));
		};

		_lesson.OnClickAsObservable().Subscribe(_ =>
		{
			SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.SoloLesson, true);
		}).AddTo(gameObject);

		_stone.OnClickAsObservable().Subscribe(_ =>
		{
			SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.ShopTop, true);
		}).AddTo(gameObject);

		_store.OnClickAsObservable().Subscribe(_ =>
		{
			SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.SpecialStore, true);
		}).AddTo(gameObject);

		_panel.OnClickAsObservable().Subscribe(_ => 
		{
			SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.PanelMission, new PanelMissionDialogData() { models = SingletonMonoBehaviour<UserDataRepository>.Instance.panelMIssionModel }, false);
		}).AddTo(gameObject);

		_debug.OnClickAsObservable().Subscribe(_ =>
		{
			SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.Debug, null, false);
		}).AddTo(gameObject);
	}

	/// <summary>
	/// Shows a one-button dialog, waits for the player's decision, then hides it.
	/// </summary>
	private IEnumerator ShowSingleDialog(string text)
	{
		DialogPresenter dialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.Single, new SingleDialogData() { text = text }, false);
		yield return dialog.WaitForDecide();
		SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
	}

	private IEnumerator DisplayModelTask(string inCharName, int inPartnerID)
	{
		// Wraps the callback-style Live2D load in an observable and waits until it completes, so
		// OnShowAwake does not finish before the model has loaded.
		yield return Observable.FromCoroutine<string>(
			(observer, cancellationToken) =>
			{
				return SingletonMonoBehaviour<L2DDraw>.Instance.Load(
					inCharName,
					inPartnerID,
					observer,
					cancellationToken);
			}).StartAsCoroutine();
	}

	private IEnumerator OnFullScreenTask(bool enable)
	{
		// The guard is held until every tween ends, and enable picks the rewind sequence for each
		// helper.
		using (GetGuardDisposable())
		{
			Sequence fullScreenSequence = null;

			foreach (UI_FullScreenHelperBase component in _fullScreenComponents)
			{
				var sequence = enable ? component.GetSequenceRewind() : component.GetSequence();

				if (fullScreenSequence == null)
				{
					// The first helper's sequence is appended and every later one is joined at the
					// start, so all full-screen animations play in parallel and the wait lasts as
					// long as the longest one.
					fullScreenSequence = DOTween.Sequence().Append(sequence);
				}
				else
				{
					fullScreenSequence.Join(sequence);
				}
			}
			yield return fullScreenSequence.WaitForCompletion();
		}
	}

	/// <summary>
	/// Called with the new page: it cancels the pending auto-advance, turns on only the toggle
	/// whose name ends in the page index, and re-arms the 5-second timer, so a manual swipe
	/// restarts the count. For page 2, only "PageElement2" stays on.
	/// </summary>
	public void OnValueChange(ScrollRectPaging page)
	{
		if (timer != null)
		{
			timer.Dispose();
		}

		foreach (Transform pageElement in _pageParent.transform)
		{
			pageElement.GetComponent<Toggle>().isOn = (pageElement.name == string.Format("PageElement" + page.pageIndex)) ? true : false;
		}

		OnBannerTimer();
	}

	private void OnBannerTimer()
	{
		// One-shot timer tied to this component's lifetime; it advances one page and does not
		// repeat by itself.
		timer = Observable.Timer(TimeSpan.FromSeconds(5.0f))
			.Subscribe(l =>_pagingView.NextPage())
			.AddTo(this);
	}

	/// <summary>
	/// Keeps only banners whose start is at or before now and whose end is after now, compared as
	/// Unix seconds. A banner ending at 12:00 is dropped at exactly 12:00.
	/// </summary>
	private void DisplayBanner()
	{	
		// 現在の時刻を検索条件として取得
		model = homeModel.Banner.Where(b => {
			return GetUnixTime(DateTime.Parse(b.StartDateTime)) <= GetUnixTime(DateTime.Now) && GetUnixTime(DateTime.Parse(b.EndDateTime)) > GetUnixTime(DateTime.Now);
		}).OrderBy(x => x.Priority).ToArray();
		// One paging element is created per active banner, and the toggle row below is rebuilt to
		// the same count.
		_pagingView.CreateElements(model.Length);

		foreach (Transform content in _pageParent.transform)
		{
			// Old toggles are removed first so repeated shows do not pile up indicators; Unity
			// destroys them at the end of the frame.
			Destroy(content.gameObject);
		}

		for (int i = 0; i < model.Length; i++)
		{
			GameObject instance = Object.Instantiate(_pageToggle);
			instance.name = string.Format("PageElement" + i.ToString());

			instance.transform.SetParent(_pageParent.transform);
			instance.transform.localScale = Vector3.one;
			instance.transform.localPosition = Vector3.zero;

			instance.SetActive(true);

			if (i == 0)
			{
				// The first indicator starts on because the carousel opens on page 0.
				instance.GetComponent<Toggle>().isOn = true;
			}
		}
	}

	/// <summary>
	/// Builds the notice toasts in this order: multiplayer unlock, new missions, friend call, new
	/// solo stories, new partner stories. It then hands the list to Notice for staggered display.
	/// </summary>
	private void DisplayNofity()
	{
		List<GameObject> items = new List<GameObject>();

		// MultiFirstOpen makes the unlock notice appear once per device after the level reaches 5.
		int check = PlayerPrefs.GetInt("MultiFirstOpen", 0);

		// 探偵団レベルが達成してる場合、マルチを解放したことをお知らせする
		if (SingletonMonoBehaviour<UserDataRepository>.Instance.common.GetUserLevelMaster().Level >= 5 && check == 0)
        {
			PlayerPrefs.SetInt("MultiFirstOpen", 1);

			GameObject obj = Instantiate();
			obj.GetComponentInChildren<Button>().gameObject.SetActive(false);
			obj.GetComponentInChildren<Text>().text = (SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("Home_NotifyMultiText"));
			items.Add(obj);
		}

		// ローカルに保持されているミッションIDリストを取得
		var missions = PlayerPrefs.GetString("LastMissionID").Split(new[]{ ","},StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();

		//新規ミッション追加のお知らせ
		bool missionOpen = (missions.Length == 0 && homeModel.NewMission.Length > 0);
		Debug.Log(PlayerPrefs.GetString("LastMissionID"));
		for (int i = 0; i < homeModel.NewMission.Length; i++)
		{
			if (!missions.Contains(homeModel.NewMission[i]))
			{
				missionOpen = true;
				break;
			}
		}
		if (missionOpen)
		{
			Debug.Log(string.Join(",", homeModel.NewMission.Select(x => x.ToString()).ToArray()));
			PlayerPrefs.SetString("LastMissionID", string.Join(",",homeModel.NewMission.Select(x => x.ToString()).ToArray()));
			GameObject obj = Instantiate();
			obj.GetComponentInChildren<Button>().gameObject.SetActive(false);
			obj.GetComponentInChildren<Text>().text = (SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("Home_NotifyMissionText"));
			items.Add(obj);
		}

		// スカウトされたマルチバトルの部屋ができてたらお知らせする
		if (homeModel.FriendCall >= 1 || SingletonMonoBehaviour<UserDataRepository>.Instance.isFriendCall)
		{
            SingletonMonoBehaviour<UserDataRepository>.Instance.isFriendCall = false;
									
			GameObject obj = Instantiate();
			Button button = obj.GetComponentInChildren<Button>();
            button.OnClickAsObservable().Subscribe(_ =>
                SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.MultiRoom, true, new MultiRoomPageData() { displayType = MultiRoomPage.DisplayType.Friend })
            ).AddTo(gameObject);
            button.gameObject.SetActive(true);
			obj.GetComponentInChildren<Text>().text = SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("Home_NotifyButtleText");
			items.Add(obj);
		}

		// The JSON list under "LastSoloStories" is read first; only when it parses to null does
		// the comma list under LastSoloStoriesKey apply.
		NewsStoryIdList soloStoryListJson = JsonUtility.FromJson<NewsStoryIdList>(PlayerPrefs.GetString("LastSoloStories"));
		int[] soloStoryList;
		if (soloStoryListJson != null)
		{
			soloStoryList = soloStoryListJson.IdList.ToArray<int>();
		}
		else
		{
			soloStoryList = PlayerPrefs.GetString(LastSoloStoriesKey).Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
		}
		
		// ひとりモード新規追加の差分があるかチェック
		bool soloStoriesOpen = (soloStoryList.Length == 0 && homeModel.SoloNewStories.Length != 0);
		// 差分あったらお知らせする
		if (!soloStoryList.SequenceEqual(homeModel.SoloNewStories))
		{
			soloStoriesOpen = true;
		}

		if (soloStoriesOpen)
		{
			// Saved as a comma list so the next comparison reads it through the fallback branch
			// once the JSON key is deleted below.
			PlayerPrefs.SetString(LastSoloStoriesKey, string.Join(",", homeModel.SoloNewStories.Select(x => x.ToString()).ToArray())); // 次回比較できるように保存しておく
			GameObject soloObj = Instantiate();
			soloObj.GetComponentInChildren<Button>().gameObject.SetActive(false);
			soloObj.GetComponentInChildren<Text>().text = SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("Home_NotifySoloText");
			items.Add(soloObj);

			// おしらせ終わったら、PlayerPrefsに保存されているストーリー配列を削除する
			PlayerPrefs.DeleteKey("LastSoloStories");
		}

		// パートナーモード新規追加の差分があるかチェック
		NewsStoryIdList partnerStoryListJson = JsonUtility.FromJson<NewsStoryIdList>(PlayerPrefs.GetString("LastPartnerStories"));
		int[] partnerStoryList;
		if (partnerStoryListJson != null)
		{
			partnerStoryList = partnerStoryListJson.IdList.ToArray<int>();
		}
		else
		{
			partnerStoryList = PlayerPrefs.GetString(LastPartnerStoriesKey).Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
		}

		bool partnerStoriesOpen = (partnerStoryList.Length == 0 && homeModel.PartnerNewStories.Length != 0);
		if (!partnerStoryList.SequenceEqual(homeModel.PartnerNewStories))
		{
			partnerStoriesOpen = true;
		}

		if (partnerStoriesOpen)
		{
			PlayerPrefs.SetString(LastPartnerStoriesKey, string.Join(",", homeModel.PartnerNewStories.Select(x => x.ToString()).ToArray())); // 次回比較できるように保存しておく
			GameObject partnerObj = Instantiate();
			partnerObj.GetComponentInChildren<Button>().gameObject.SetActive(false);
			partnerObj.GetComponentInChildren<Text>().text = SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("Home_NotifyPartnerText");
			items.Add(partnerObj);

			// おしらせ終わったら、PlayerPrefsに保存されているストーリー配列を削除する
			PlayerPrefs.DeleteKey("LastPartnerStories");
		}

		StartCoroutine(Notice(items));
	}

	/// <summary>
	/// Shows at most two toasts at once. Each slides from x 400 to 0 in 0.3s, stays 4s, slides back
	/// to 400, then is deactivated and destroyed, which frees a slot. Toasts A, B and C: A slides
	/// in; B lifts A from y -100 to 0, then slides in below it; C waits until A leaves, then lifts
	/// B and slides in.
	/// </summary>
	private IEnumerator Notice(List<GameObject> listObject)
	{
		int displayCount = 0;
		for (int i = 0; i < listObject.Count; ++i)
		{
			// Cleared when the slide-in finishes, so the loop waits for each toast's entry before
			// taking the next.
			bool isWait = true;

			// Blocks while two toasts are still on screen; the exit callback decrements the count.
			yield return new WaitWhile(() => displayCount >= 2);
			displayCount++;

			if(listObject.Count >= 2 && displayCount >= 2)
			{
				isWait = true;
				// The previous toast is moved up to y 0 to clear the spawn row at y -100 for the
				// incoming one.
				DOTween.Sequence().Append(listObject[i - 1].transform.DOLocalMoveY(0f, 0.3f).SetEase(Ease.Linear)).OnComplete(() =>
				{
					isWait = false;
				});

				yield return new WaitWhile(() => isWait);
			}

			// Copies the loop index so the completion callbacks keep this toast's index.
			int index = i;

			DOTween.Sequence()
				.Append(listObject[index].transform.DOLocalMoveX(0f, 0.3f).SetEase(Ease.Linear))
				.OnComplete(
					() =>
					{
						isWait = false;

						DOTween.Sequence()
							.AppendInterval(4f)
							.Append(listObject[index].transform.DOLocalMoveX(400f, 0.3f).SetEase(Ease.Linear))
							.OnComplete(
								() =>
								{
									listObject[index].SetActive(false);
									listObject[index].Destroy(false);
									displayCount--;
								});
					});

			yield return new WaitWhile(() => isWait);
		}
	}

	/// <summary>
	/// Clones the toast prototype under the notice parent at (400, -100), off to the right on the
	/// lower row where Notice expects it to start; Object.Instantiate is named in full because this
	/// method shares its name.
	/// </summary>
	private GameObject Instantiate()
	{
		GameObject obj = Object.Instantiate(_notifyProto);
		obj.transform.SetParent(_notifyParent.transform);
		obj.transform.localScale = Vector3.one;
		obj.transform.localPosition = new Vector3(400.0f, -100.0f, 0.0f);
		obj.SetActive(true);

		return obj;
	}

	private IEnumerator GetNews()
	{
		// Requests the notification list; only a Finished state with a status below 400 is
		// handled, so on failure no badge update, news dialog or toasts follow.
		HTTPRequest www = new HTTPRequest(new Uri(NotificationDialog.GetNotificationUri("0", true)),
			(request, response) =>
			{
				switch (request.State)
				{
					case HTTPRequestStates.Finished:
						if (response.StatusCode < 400)
						{
							try
							{
								// JsonUtility cannot parse a top-level array, so the response is
								// wrapped in an object with a "list" field first.
								string json = "{ \"list\": " + response.DataAsText + " }";
								newsIdList = JsonUtility.FromJson<TronResponse>(json).list.Select(n => n.id).ToList();
								RefreshNewsBadge();
								StartCoroutine(OnOpenNews());
							}
							catch (Exception ex)
							{
								Debug.Log(ex);
							}
						}
						break;
				}
			});
		www.Send();
		// BestHTTP requests can be yielded, which waits here until the request ends.
		yield return www;
	}

	private IEnumerator OnOpenNews()
	{
		// This call also stamps today under NewsKey, so the dialog opens automatically only on the
		// first run of a day unless the id list changed.
		bool isOpen = CheckNextDay(NewsKey);

		// ファイルを取得
		string listJson = PlayerPrefs.GetString(LastNewsKey, string.Empty);
		NewsList newsObj = new NewsList();
		newsObj.IdList = newsIdList;
		if (!string.IsNullOrEmpty(listJson))
		{
			List<int> lastNewsList = JsonUtility.FromJson<NewsList>(listJson).IdList;
			if (!newsIdList.SequenceEqual(lastNewsList))
			{
				isOpen = true;
			}
		}

		// The current list is saved on every run, so the next comparison is against this response.
		PlayerPrefs.SetString(LastNewsKey, JsonUtility.ToJson(newsObj));
		PlayerPrefs.Save();

		if (isOpen)
		{
			DialogPresenter dialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.Notification, new NotificationDialogData() { categoty = 0 }, false);
			yield return dialog.WaitForDecide();
		}

		// Toasts start only after the news dialog, if one opened, is closed.
		DisplayNofity();
	}

	/// <summary>
	/// Manual open from the notice button; the badge is recounted after the dialog closes.
	/// </summary>
	private IEnumerator OpenNews()
	{
		DialogPresenter dialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(
				Dialog.Notification, new NotificationDialogData() { categoty = 0 }, false);
		yield return dialog.WaitForDecide();
		RefreshNewsBadge();
	}

	/// <summary>
	/// Counts distinct ids in newsIdList that are absent from the saved OpenNewsID list. News
	/// [1,2,3,3] with opened [2] counts 1 and 3, so the badge shows "2"; at zero, the badge's
	/// parent is hidden.
	/// </summary>
	private void RefreshNewsBadge()
	{
		// おしらせを開いたか照合する
		List<int> openIds = new List<int>();
		if (!string.IsNullOrEmpty(PlayerPrefs.GetString("OpenNewsID", string.Empty)))
		{
			openIds = JsonUtility.FromJson<NewsList>(PlayerPrefs.GetString("OpenNewsID", string.Empty)).IdList;
		}

		ArrayList ids = new ArrayList(newsIdList.Count);
		foreach (int id in newsIdList)
		{
			int index = System.Array.IndexOf(openIds.ToArray(), id);
			if (index < 0 && !ids.Contains(id))
			{
				ids.Add(id);
			}
		}

		_newsNum.text = ids.Count.ToString();
		_newsNum.transform.parent.gameObject.SetActive(ids.Count > 0);
	}

	/// <summary>
	/// Stores the story name in the repository and loads the Adventure scene, which leaves the home
	/// page.
	/// </summary>
	private void StartADV(string advName)
	{
		SingletonMonoBehaviour<UserDataRepository>.Instance.playingEventAdv = advName;
		SceneManager.LoadScene(Scene.Adventure.ToString());
	}

	public override IEnumerator OnPreShow()
	{
		if (!isDemo)
		{
			// Both keys are deleted before the report, so a saved result is sent at most once.
			// Event types other than 1, 5, 6 and 7 are discarded with no request.
			string battleData = PlayerPrefs.GetString("prefix_playerprefs_battle_result", string.Empty);

			if (!string.IsNullOrEmpty(battleData))
			{
				int eventType = PlayerPrefs.GetInt("EventType");
				PlayerPrefs.DeleteKey("prefix_playerprefs_battle_result");
				PlayerPrefs.DeleteKey("EventType");

				switch (eventType)
				{
					case 1:
						{
							var resultApi = ObservableClient.Get<CommonResponse>(string.Format("multibattle/rankmatch/battle_result/{0}/{1}", battleData, 1));
							yield return resultApi;
							break;
						}

					case 5:
						{
							var resultApi = ObservableClient.Get<CommonResponse>(string.Format("multibattle/homunculus/battle_result/{0}/{1}", battleData, 1));
							yield return resultApi;
							break;
						}

					case 6:
						{
							var resultApi = ObservableClient.Get<CommonResponse>(string.Format("multibattle/halloween/battle_result/{0}/{1}", battleData, 1));
							yield return resultApi;
							break;
						}

					case 7:
						{
							var resultApi = ObservableClient.Get<CommonResponse>(string.Format("multibattle/xmas/battle_result/{0}/{1}", battleData, 1));
							yield return resultApi;
							break;
						}
				}
			}
			


			//共通情報
			var commonApi = ObservableClient.Get<CommonResponse>("commons", true);
			yield return commonApi;
			SingletonMonoBehaviour<UserDataRepository>.Instance.common = commonApi.Result.Commons;
			// The repository timestamp is set only while it is still 0, so it keeps the first
			// server time seen; every day check measures against it.
			if (SingletonMonoBehaviour<UserDataRepository>.Instance.timestamp == 0)
			{
				SingletonMonoBehaviour<UserDataRepository>.Instance.timestamp = commonApi.Result.Timestamp;
			}

			// If the fresh server time falls on another local date than the stored one, the player
			// is sent to the title and loading stops. Stored 23:59 on one day and server 00:01 on
			// the next leads there.
			if (CheckNextDay(commonApi.Result.Timestamp))
			{
				SingletonMonoBehaviour<LoadingManager>.Instance.Hide();
				yield return ChangeSceneTitle("日付が変わりました。\nタイトル画面へ戻ります", 0);
				yield break;
			}

			//ログインボーナス
			var loginBonusApi = ObservableClient.Get<HomeLoginBonusResponse>("home/loginbonus", true);
			yield return loginBonusApi;
			loginBonusModel = loginBonusApi.Result.home;

			//ストーンの残り回数
			{
				var stoneApi = ObservableClient.Get<HomeStonePopResponse>(string.Format("home/stone_pop"));
				yield return stoneApi;
				stonePopModel = stoneApi.Result.home.Items;

				var getStoneApi = ObservableClient.Get<HomeGetStoneResponse>(string.Format("home/get_stone"));
				yield return getStoneApi;
				getStoneModel = getStoneApi.Result.home;

				// The stone button shows only when the stone 1001 entry has Rest -1, and
				// purchasedStone is set to the opposite. With no such entry, the button hides and
				// purchasedStone is left unchanged.
				bool enable = false;
				if (stonePopModel.Any(x => x.StoneId == 1001))
				{
					enable = stonePopModel.FirstOrDefault(x => x.StoneId == 1001).Rest == -1;
					SingletonMonoBehaviour<UserDataRepository>.Instance.purchasedStone = stonePopModel.FirstOrDefault(x => x.StoneId == 1001).Rest == -1 ? false : true;
				}

				//解読石ボタン表示条件
				_stone.gameObject.SetActive(enable);
			}

			//サービス情報
			var homeApi = ObservableClient.Get<HomeResponse>("home", true);
			yield return homeApi;
			homeModel = homeApi.Result.home;
			// Events are shared through the repository as well as kept in homeModel for
			// DisplayTask.
			SingletonMonoBehaviour<UserDataRepository>.Instance.homeEventModel = homeModel.Events;

			//プレゼント
			_presentNum.text = homeModel.UnopenPresents.ToString();
			_presentNum.transform.parent.gameObject.SetActive(homeModel.UnopenPresents > 0);

			//ミッション
			int missions = homeModel.RewardMission.Length;
			_missionNum.text = string.Format("{0}", missions);
			_missionNum.transform.parent.gameObject.SetActive(missions > 0);

			//ミッション新規追加
			_missionNew.SetActive(homeModel.NewMission.Length > 0);

			//単話ボタン表示条件
			_lesson.gameObject.SetActive(!homeModel.IsLessonAllClear());

			//特別ショップボタン表示条件
			_store.gameObject.SetActive(homeModel.SetGacha == 1);

			//バナー
			DisplayBanner();

			//イベント通知アイコン表示
			_eventBadge.gameObject.SetActive(false);
			if (homeModel.Events.Length > 0)
			{
				// The Any check guarantees that FirstOrDefault below finds an event, and only the
				// first event with a badge path sets the image.
				if (homeModel.Events.Any(x => !string.IsNullOrEmpty(x.BadgeImagePath)))
				{
					_eventBadge.gameObject.SetActive(true);
					string url = homeModel.Events.FirstOrDefault(x => !string.IsNullOrEmpty(x.BadgeImagePath)).BadgeImagePath;
					SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(url, ImageSize.UnSpecified, _eventBadge).Subscribe();
				}
			}

			//スプラッシュバナー
			if (bannerSplashModel == null)
			{
				var bannerSplashApi = ObservableClient.Get<BannerSlpashResponse>("banner/splash", true);
				yield return bannerSplashApi;
				SingletonMonoBehaviour<UserDataRepository>.Instance.userBannerSplashModel = bannerSplashApi.Result.Banner;
				bannerSplashModel = SingletonMonoBehaviour<UserDataRepository>.Instance.userBannerSplashModel;
			}
			else
			{
				if (bannerSplashModel.Length == 0)
				{
					var bannerSplashApi = ObservableClient.Get<BannerSlpashResponse>("banner/splash", true);
					yield return bannerSplashApi;
					SingletonMonoBehaviour<UserDataRepository>.Instance.userBannerSplashModel = bannerSplashApi.Result.Banner;
					bannerSplashModel = SingletonMonoBehaviour<UserDataRepository>.Instance.userBannerSplashModel;
				}
				else
				{
					SingletonMonoBehaviour<UserDataRepository>.Instance.userBannerSplashModel = bannerSplashModel;
				}
			}

			//スキン&エモート
			{
				var api = ObservableClient.Get<EmoteResponse>("emote", true);
				yield return api;
				SingletonMonoBehaviour<UserDataRepository>.Instance.emoteModel = api.Result.Emotes;
				// The deck keeps the ids of emotes with a nonzero Slot, in response order.
				SingletonMonoBehaviour<UserDataRepository>.Instance.emoteDeck = api.Result.Emotes.Where(x => x.Slot != 0).Select(x => x.EmoteId).ToArray();
			}

			// パネルミッション
			{
				// Requested only while PanelMissionKey is below 2; reassigning the array triggers
				// the watcher set up in Awake.
				bool isClear = PlayerPrefs.GetInt(PanelMissionKey, 0) >= 2;
				if (!isClear)
				{
					var api = ObservableClient.Get<MissionResponse>("missions/panel", true);
					yield return api;
					SingletonMonoBehaviour<UserDataRepository>.Instance.panelMIssionModel = api.Result.Missions;
				}
			}
		}
	}

	public override IEnumerator OnShowAwake()
	{
		SingletonMonoBehaviour<Assets.CRISoundPlayer>.Instance.PlayBgm("BGM_02", true);

		// The page show waits for the partner's Live2D model to finish loading.
		yield return DisplayModelTask(SingletonMonoBehaviour<UserDataRepository>.Instance.common.GetCostumeMaster().Live2dPath, SingletonMonoBehaviour<UserDataRepository>.Instance.common.PartnerId);
	}
	
	protected override void OnShowStart()
	{
		base.OnShowStart();

		// The debug button shows only in development builds.
		_debug.gameObject.SetActive(Configs.IsDevelop);

		SingletonMonoBehaviour<L2DCrossFade>.Instance.CrossFadeDirect(true);
		SingletonMonoBehaviour<L2DDraw>.Instance.SetActiveUguiClickSender(true);

		// Sprite index 0 is used from level 5 up, 1 below it.
		_spriteSwitch.Change(SingletonMonoBehaviour<UserDataRepository>.Instance.common.GetUserLevelMaster().Level >= 5 ? 0 : 1);

		// Not awaited, so the dialog chain runs after the show continues.
		StartCoroutine(DisplayTask());
	}

	/// <summary>
	/// Runs the home dialogs one after another, each waiting for a decision and hiding before the
	/// next, with a frame between them. A Cancel in the monthly continuation or splash dialog ends
	/// the task, which skips the news fetch, event story and cut-in.
	/// </summary>
	private IEnumerator DisplayTask()
	{
		//ログインボーナスチェック
		foreach (UserLoginBonusModel loginBonus in loginBonusModel)
		{
			// A login bonus dialog is shown only when one of its contents has NowGet == 1.
			if (loginBonus.Contents.Any(x => x.NowGet == 1))
			{
				DialogPresenter dialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.LoginBonus, new LoginBonusDialogData() { model = loginBonus }, false);
				yield return dialog.WaitForDecide();
				SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
				yield return new WaitForEndOfFrame();
			}
		}


		//毎月の解読石配布
		foreach (UserGetStoneModel model in getStoneModel)
		{
			DialogPresenter getDialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.MonthlyReward, new MonthlyRewardDialogData() { model = model }, false);
			yield return getDialog.WaitForDecide();
			SingletonMonoBehaviour<UIManager>.Instance.HideDialog();

			StonePopModel stonePop = stonePopModel.FirstOrDefault(x => x.StoneId == model.StoneId);

			// Below 7 remaining, the continuation dialog follows: Rest 6 shows it, Rest 7 does
			// not.
			if (stonePop.Rest < 7)
			{
				DialogPresenter popDialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.MonthlyContinuation, new MonthlyContinuationDialogData() { model = stonePop }, false);
				yield return popDialog.WaitForDecide();
				SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
				if (popDialog.decisionType == DecisionType.Cancel)
				{
					yield break;
				}
			}
			yield return new WaitForEndOfFrame();
		}

		//スプラッシュバナーチェック
		foreach (UserBannerSplashModel model in SingletonMonoBehaviour<UserDataRepository>.Instance.userBannerSplashModel)
		{
			// The banner is dropped from the local copy before it shows, so after a Cancel the
			// rest stay pending and OnPreShow keeps that non-empty copy instead of refetching.
			List<UserBannerSplashModel> list = bannerSplashModel.ToList();
			list.Remove(model);
			bannerSplashModel = list.ToArray();

			DialogPresenter dialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.BannerSplash, new BannerSplashDialogData() { splashModel = model }, false);
			yield return dialog.WaitForDecide();
			SingletonMonoBehaviour<UIManager>.Instance.HideDialog();

			if(dialog.decisionType == DecisionType.Cancel)
			{
				yield break;
			}
			yield return new WaitForEndOfFrame();
		}

		//クリスマスイベントの起動
		if (homeModel.Events.Any(x => x.EventType == 7))
		{
			//1日に1回表示する
			if (CheckNextDay(ChristmasDialogKey))
			{
				int sockReward = 0;
				using (GetGuardDisposable())
				using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable())
				{
					var api = ObservableClient.Get<EventChristmasStatusResponse>(string.Format("multibattle/xmas/status/{0}", homeModel.Events.FirstOrDefault(x => x.EventType == 7).EventId), true);
					yield return api;
					sockReward = api.Result.Status.SockReward;
				}
				// The dialog appears only when the status reports SockReward 1.
				if (sockReward == 1)
				{
					DialogPresenter dialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.EventChristmas, new EventChristmasDialogData() { displayType = EventChristmasDialog.DisplayType.Home, eventId = homeModel.Events.FirstOrDefault(x => x.EventType == 7).EventId }, false);
					yield return dialog.WaitForDecide();
					SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
				}
			}
		}

		// Started separately and not awaited, so news loads alongside the steps below.
		StartCoroutine(GetNews());

		//イベントADV 起動
		if (homeModel.Events.Length > 0)
		{
			if (homeModel.Events.Any(x => !string.IsNullOrEmpty(x.StartAdv)))
			{
				UserHomeEventModel model = homeModel.Events.FirstOrDefault(x => !string.IsNullOrEmpty(x.StartAdv));
				// Only the first event with a story is checked. The key "EventId_EventType" (for
				// example "12_6") marks it as played, so the story starts once per device and the
				// task ends as the scene changes.
				string key = string.Format("{0}_{1}", model.EventId, model.EventType);
				if (string.IsNullOrEmpty(PlayerPrefs.GetString(key, string.Empty)))
				{
					string eventAdvName = model.StartAdv;
					PlayerPrefs.SetString(key, eventAdvName);
					StartADV(eventAdvName);
					yield break;
				}
			}
		}

		// The cut-in plays once when panel missions exist and the key is still 0; it is set to 1
		// before playing.
		bool firstOpen = PlayerPrefs.GetInt(PanelMissionKey, 0) == 0;
		if (SingletonMonoBehaviour<UserDataRepository>.Instance.panelMIssionModel.Length > 0 && firstOpen)
		{
			PlayerPrefs.SetInt(PanelMissionKey, 1);
			using (GetGuardDisposable())
			{
				Debug.Log("カットイン");
				bool isEnd = false;

				// Starts at the right screen edge fully opaque, slides to x 0 in 0.4s, holds 1.5s,
				// then slides to -Screen.width while fading out. On completion it resets to the
				// right edge and hides the mask, and input stays guarded until isEnd.
				Sequence sequence = DOTween.Sequence()
					.OnStart(() =>
					{
						_cutIn.transform.localPosition = new Vector3(Screen.width, _cutIn.transform.localPosition.y, _cutIn.transform.localPosition.z);
						DOTween.ToAlpha(() => _cutIn.color, color => _cutIn.color = color, 1.0f, 0.0f);
						_cutinMask.SetActive(true);
					})
					.Append(_cutIn.transform.DOLocalMoveX(0, 0.4f).SetEase(Ease.Linear))
					.AppendInterval(1.5f)
					.Append(_cutIn.transform.DOLocalMoveX(-Screen.width, DEFAULT_TWEEN_DURATION))
					.Join(DOTween.ToAlpha(() => _cutIn.color, color => _cutIn.color = color, 0, DEFAULT_TWEEN_DURATION))
					.OnComplete(() =>
					{
						_cutIn.transform.localPosition = new Vector3(Screen.width, _cutIn.transform.localPosition.y, _cutIn.transform.localPosition.z);
						DOTween.ToAlpha(() => _cutIn.color, color => _cutIn.color = color, 0, 0.0f);
						_cutinMask.SetActive(false);
						isEnd = true;
					});

				yield return new WaitUntil(() => isEnd);
			}
		}


		// Sort and filter settings return to their defaults when the repository's card list mode
		// is CardPowerupList.
		if (SingletonMonoBehaviour<UserDataRepository>.Instance.cardListPageDisplayType == CardListPage.DisplayType.CardPowerupList)
		{
			SortFilterDialog.SetFilterDefault();
			SortFilterDialog.SetSortDefault();
		}
	}

	protected override void OnShowComplete()
	{
		base.OnShowComplete();
		// The loading overlay is hidden once the show completes.
		SingletonMonoBehaviour<LoadingManager>.Instance.Hide();
	}

	protected override void OnHideStart()
	{
		base.OnHideStart();
		SingletonMonoBehaviour<L2DCrossFade>.Instance.CrossFadeDirect(false);
		SingletonMonoBehaviour<L2DDraw>.Instance.SetActiveUguiClickSender(false);

		// Stops the banner auto-advance so it cannot turn pages while hidden.
		if (timer != null)
		{
			timer.Dispose();
		}

		// Removes any visible toasts so they do not persist to the next show.
		foreach (Transform content in _notifyParent.transform)
		{
			Destroy(content.gameObject);
		}
	}

	// DateTimeをUnix秒に変換
	private long GetUnixTime(DateTime dateTime)
	{
		// DateTime values of Unspecified kind are treated as local before conversion; fractional
		// seconds are truncated. 1970-01-01 00:01:30 UTC gives 90.
		dateTime = dateTime.ToUniversalTime();
		return (long)(dateTime - UNIX_EPOCH).TotalSeconds;
	}

	private DateTime GetDateTime(long unixTime)
	{
		// Returns local time, so every day comparison uses the device's local calendar date.
		return UNIX_EPOCH.AddSeconds(unixTime).ToLocalTime();
	}

	// 一日最初だけ反応する処理
	private bool CheckNextDay(string key)
	{
		// A missing key reads as "0", the epoch, which differs from any current date, so the first
		// call returns true. The result also depends on the repository timestamp set in OnPreShow.
		var oldDateTime = GetDateTime(long.Parse(PlayerPrefs.GetString(key,"0")));
		var nowDateTime = GetDateTime(SingletonMonoBehaviour<UserDataRepository>.Instance.timestamp);

		Debug.Log("----------------------------------------------------------------");
		Debug.Log("key = " + key);
		Debug.Log("oldDateTime = " + oldDateTime.ToString("yyyy/MM/dd"));
		Debug.Log("nowDateTime = " + nowDateTime.ToString("yyyy/MM/dd"));

		// 日付が変わっている場合
		if (!oldDateTime.ToString("yyyy/MM/dd").Equals(nowDateTime.ToString("yyyy/MM/dd")))
		{
			Debug.Log("GetUnixTime = " + GetUnixTime(nowDateTime));
			PlayerPrefs.SetString(key, string.Format("{0}", GetUnixTime(nowDateTime)));
			PlayerPrefs.Save();
			return true;
		}

		return false;
	}

	// 日付が変わったかどうかの判定
	private bool CheckNextDay(long now)
	{
		var nowDateTime = GetDateTime(SingletonMonoBehaviour<UserDataRepository>.Instance.timestamp);
		var oldDateTime = GetDateTime(now);

		// 日付が変わっている場合
		if (!nowDateTime.ToString("yyyy/MM/dd").Equals(oldDateTime.ToString("yyyy/MM/dd")))
		{
			return true;
		}

		return false;
	}
}
