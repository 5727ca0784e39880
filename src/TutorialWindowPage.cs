/*
 * Runs a paged tutorial window. The rows of MasterTutorialTexts whose TutorialKey equals the
 * received key become its pages, and each OK press moves one page on. SetReceivableData must run
 * before OnShowStart, because OnShowStart reads key, filters the rows and resets the page counter.
 * Keys starting with "lesson" first show a title screen; every other key displays page 0 at once.
 * On the last page OK invokes the callback and hides the page, and hiding re-enables input on the
 * adventure engine. Two other buttons post tutorial progress to the server and then open the story
 * scene or the solo lesson page.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Utage;
using System;
using System.Linq;
using UnityEngine.SceneManagement;
using Assets;

public class TutorialWindowPage : PagePresenter,IDataReceiver
{
	[SerializeField] Image bg;
	[SerializeField] Button okButton;
	[SerializeField] Button nextStoryButton;
	[SerializeField] Button battleRuleButton;
	[SerializeField] TutorialWindowUI tutorialUI;
	[SerializeField] LessonTitleUI lessonUI;
	[SerializeField] GameObject mainWindow;
	[SerializeField] GameObject lessonTitle;
	[SerializeField] Button lessonTitleButton;

	string key;
	AdvEngine advEngine;
	System.Action callback;
	int windowType;
	MasterTutorialTextModel[] masterTutorialTexts;
	int nowPage;
	int maxPage;
	const int balloonSmallTextHeight = 50;

	void Start()
	{
		okButton.OnClickAsObservable().Subscribe(_ =>
		{
			// maxPage is the number of matching rows, so with 3 rows pages 0, 1 and 2 are shown
			// and the press on page 2 closes the window.
			if(nowPage >= maxPage-1)
			{
				if(callback != null)
				{
						callback();
						// Clearing the field means the callback runs at most once per received
						// data.
						callback = null;
				}
				UIManager.Instance.HidePage();
			}else{
				nowPage++;
				// nowPage has already moved on, but windowType still holds the previous page's
				// type until SetInfo runs, so this hides the old panel.
				SetDispWindowType(false);
				Display();
			}
		}).AddTo(gameObject);

		nextStoryButton.OnClickAsObservable().Subscribe(_=>{
			StartCoroutine(OnNextStory());
		}).AddTo(gameObject);

		battleRuleButton.OnClickAsObservable().Subscribe(_=>{
			StartCoroutine(OnBattleRule());
		}).AddTo(gameObject);

		lessonTitleButton.OnClickAsObservable().Subscribe(_=>
		{
			// Lesson keys open on the title screen; this button swaps to the main window and shows
			// the current page.
			mainWindow.SetActive(true);
			lessonTitle.SetActive(false);
			Display();
		}).AddTo(gameObject);
	}

	IEnumerator OnNextStory()
	{
		AppsflyerSettings.OnTracking(AppsFlyerEventType.Tutorial_Completion);
		AppsflyerSettings.OnTracking(AppsFlyerEventType.Tutorial_Completion_Story);
		var data = new Dictionary<string, string> { { "tutorial", ((int)Tutorial.Unity).ToString() } };
		var commonApi = ObservableClient.Post<DefaultResponse>("commons", data);
		using (GetGuardDisposable())
		{
			yield return commonApi;
		}

		// The local tutorial stage is set after the post has completed.
		UserDataRepository.Instance.common.Tutorial = (int)Tutorial.Unity;

		var mainStoryApi = ObservableClient.Get<QuestResponse>("story/main");

		yield return mainStoryApi;
		yield return ObservableClient.DialogHandler(mainStoryApi);
		if (mainStoryApi.HasError)
		{
			yield break;
		}
		UserDataRepository.Instance.quests = mainStoryApi.Result.Quests;

		// Picks the quest with QuestId 2 from the freshly loaded list and makes it the current
		// quest.
		var quest = UserDataRepository.Instance.quests.FirstOrDefault(x => x.QuestId == 2);

		UserDataRepository.Instance.SetQuestData(quest);


		var storyApi = ObservableClient.Get<QuestStartResponse>($"story/start/main/{quest.QuestId}");

		using (LoadingManager.Instance.GetLoadingDisposable())
		{
			yield return storyApi;
		}

		yield return ObservableClient.DialogHandler(storyApi);

		if (storyApi.HasError)
		{
			yield break;
		}

		// Story_Start is tracked only for quests not yet in the END state.
		if(quest.State != (int)QuestState.END)
		{
			AppsflyerSettings.OnTracking(AppsFlyerEventType.Story_Start, quest.QuestId);
		}

		// The token from the story start response is stored before the Adventure scene is loaded.
		UserDataRepository.Instance.token = storyApi.Result.Quests.Token;

		SceneManager.LoadScene(Scene.Adventure.ToString());
		CRISoundPlayer.Instance.BGMStop();
	}

	IEnumerator OnBattleRule()
	{
		AppsflyerSettings.OnTracking(AppsFlyerEventType.Tutorial_Completion);
		AppsflyerSettings.OnTracking(AppsFlyerEventType.Tutorial_Completion_Lesson);
		CRISoundPlayer.Instance.PlayBgm("BGM_02", true);

		#region APIリクエスト

		var data = new Dictionary<string, string> { { "tutorial", ((int)Tutorial.Unity).ToString() } };
		var api = ObservableClient.Post<DefaultResponse>("commons", data);
		using (GetGuardDisposable())
		{
			yield return api;
		}

		UserDataRepository.Instance.common.Tutorial = (int)Tutorial.Unity;
		#endregion

		UIManager.Instance.ShowPage(Page.SoloLesson, false, null);
	}

	void Display()
	{
		SetInfo();
		SetDispOkButton();
		SetDispWindowType(true);
	}

	private void SetInfo()
	{
		var masterTutorialText = masterTutorialTexts[nowPage];
		if (masterTutorialText == null)
		{
			Debug.LogErrorFormat("Key = {0}.  No Data.", key);
			UIManager.Instance.HidePage();
			return;
		}

		// Strings "1" to "3" map to the enum; any other string is parsed as an int, so "4" selects
		// a Type4 panel, and a non-numeric string makes int.Parse throw.
		switch(masterTutorialText.WindowType)
		{
			case "1":
				windowType = (int)WindowType.ImageMain;
				break;
			case "2":
				windowType = (int)WindowType.TextMain;
				break;
			case "3":
				windowType = (int)WindowType.TwoButton;
				break;
			default:
				windowType = int.Parse(masterTutorialText.WindowType);
				break;
		}
		tutorialUI.title.text = masterTutorialText.Title;
		tutorialUI.descriptionMain.text = masterTutorialText.DescriptionMain;

		tutorialUI.balloonTextSmall.text = masterTutorialText.DescriptionSub;
		tutorialUI.balloonText.text = masterTutorialText.DescriptionSub;
		// Both balloons get the same text, measured in the small one: a preferred height of 40
		// keeps the small balloon, while 60 exceeds 50 and shows the large one instead.
		tutorialUI.balloonSmallObject.gameObject.SetActive(!(balloonSmallTextHeight < tutorialUI.balloonTextSmall.preferredHeight));
		tutorialUI.balloonObject.gameObject.SetActive((balloonSmallTextHeight < tutorialUI.balloonTextSmall.preferredHeight));
		
		var image = tutorialUI.imageObejct.GetComponent<Image>();
		// Subscribing starts the asynchronous texture load into the image.
		AssetLoader.Instance.SetTextureAsObservable(masterTutorialText.ImagePath, ImageSize.UnSpecified, image).Subscribe();
	}

	private void SetDispOkButton()
	{
		switch(windowType)
		{
			// TwoButton pages hide OK; every other type shows it.
			case (int)WindowType.TwoButton:
				okButton.transform.gameObject.SetActive(false);
				break;
			default:
				okButton.transform.gameObject.SetActive(true);
				break;
		}
	}

	private void SetDispWindowType(bool disp)
	{
		// Panels are found by the path "MainWindow/Type" plus the number, so their names must
		// match the enum values; a missing panel is ignored.
		Transform window = gameObject.transform.Find("MainWindow/Type" + windowType.ToString());
		if (window != null)
		{
			window.gameObject.SetActive(disp);
		}
	}

	protected override void OnShowStart()
	{
		base.OnShowStart();
		// The background is enabled only for the key "tutorial_002".
		bg.enabled = key.Equals("tutorial_002");
		masterTutorialTexts = MasterDataRepository.Instance.master.MasterTutorialTexts.Where(x => key == x.TutorialKey).ToArray();

		nowPage = 0;
		maxPage = masterTutorialTexts.Length;

		if (key.StartsWith("lesson"))
		{
			mainWindow.SetActive(false);
			lessonTitle.SetActive(true);
			// Uses the first matching row's title, so at least one row must match a lesson key or
			// indexing throws.
			lessonUI.title.text = masterTutorialTexts[0].Title;
			tutorialUI.chara_Alice.SetActive(false);
			tutorialUI.chara_Jun.SetActive(true);
		}
		else
		{
			mainWindow.SetActive(true);
			lessonTitle.SetActive(false);
			tutorialUI.chara_Alice.SetActive(true);
			tutorialUI.chara_Jun.SetActive(false);
			Display();
		}
	}

	protected override void OnHideComplete()
	{
		base.OnHideComplete();
		SetDispWindowType(false);

		if(advEngine != null)
		{
			// Gives input back to the adventure engine, if one was passed in with the data.
			advEngine.UiManager.IsInputTrig = true;
		}
	}

	void IDataReceiver.SetReceivableData(ReceivableDataBase data)
	{
		key = (data as TutorialWindowPageData).key;
		callback = (data as TutorialWindowPageData).callback;
		advEngine = (data as TutorialWindowPageData).advEngine;
	}

	private enum WindowType
	{
		/// <summary>
		/// The values start at 1 so they match the "1" to "3" strings and the Type1 to Type3 panel
		/// names.
		/// </summary>
		ImageMain = 1,
		TextMain,
		TwoButton,
	}
}

[Serializable]
public class TutorialWindowUI
{
	public Text title;
	public Text descriptionMain;
	public Text balloonTextSmall;
	public Text balloonText;
	public GameObject imageObejct;
	public GameObject balloonSmallObject;
	public GameObject balloonObject;
	public GameObject chara_Alice;
	public GameObject chara_Jun;
}

[Serializable]
public class LessonTitleUI
{
	public Text title;
}
