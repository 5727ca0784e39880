/*
 * Lists the chapter sound packages that are not yet on the device and downloads them on request.
 * OnPreShow asks S3Loader.LoadCheck which sound paths are already loaded. It matches each unloaded
 * path to a master chapter and collects the matches in _loadChapters, and it throws if none are
 * found. OnShowStart calls Display, which rebuilds one button per chapter plus a download-all
 * button from that list. A button starts DownloadTask, which confirms, loads each chapter's sound
 * in turn, reports the result and, on full success, drops the downloaded chapters and rebuilds the
 * buttons.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using awsS3;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Assets;
using UniRx;
using Unity.Linq;

public class MenuSoundDLPage : PagePresenter, IRightNavigationParts, IHelpParts, ILowerSubTitleParts, IBackButton,IBgEffect
{
	[SerializeField]
	private GameObject _parent;
	[SerializeField]
	private GameObject _downloadAllProto;
	[SerializeField]
	private GameObject _downloadEachProto;

	/// <summary>
	/// Every button instance Display created, including the download-all one, so the next Display
	/// can remove them all before rebuilding.
	/// </summary>
	private List<GameObject> _children = new List<GameObject>();
	/// <summary>
	/// Chapters whose sound is not yet loaded; filled in OnPreShow and shrunk only after a download
	/// that fully succeeds.
	/// </summary>
	private List<MasterChapterModel> _loadChapters = new List<MasterChapterModel>();

	void Start()
	{
	}

	void Display()
	{
		// Old buttons are removed first so that calling Display again after a download does not
		// stack duplicate rows.
		_children.Destroy(true, true);
		_children.Clear();
		foreach (var model in this._loadChapters)
		{
			var obj = _parent.Add(_downloadEachProto, TransformCloneType.KeepOriginal, true);
			obj.GetComponentInChildren<Text>().text = string.Format(
					SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("ButtonText_SoundDownload"),
					model.Id);
			obj.GetComponentInChildren<Button>().onClick.AddListener(()=>{
				// The foreach variable is a fresh variable on each iteration, so each button's
				// lambda downloads only its own chapter.
				StartCoroutine(DownloadTask(new MasterChapterModel[]{model}));
				});

			this._children.Add(obj);
		}

		if (_children.Count > 0)
		{
			// AddFirst places this button above the per-chapter rows; it is only created when at
			// least one chapter row exists.
			var afullObj = _parent.AddFirst(_downloadAllProto, TransformCloneType.KeepOriginal, true);
			afullObj.GetComponentInChildren<Button>().onClick.AddListener(() =>
			{
				// The array is taken when clicked, so it covers whatever chapters remain in
				// _loadChapters at that moment.
				StartCoroutine(DownloadTask(this._loadChapters.ToArray()));
			});
			_children.Add(afullObj);
		}
	}

	private IEnumerator DownloadTask(MasterChapterModel[] models)
	{
		DialogPresenter confirm = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(
			Dialog.Double, new DoubleDialogData() { text = SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("DialogText_SoundDownload_Confirm") } );
		yield return confirm.WaitForDecide();
		SingletonMonoBehaviour<UIManager>.Instance.HideDialog();

		// Declining ends the task before any state changes.
		if (confirm.decisionType == DecisionType.No)
			yield break;

		System.Exception ex = null;

		var gblu = this.GetGuardDisposable();
		// The screen is kept awake during the download; disp restores the system setting when the
		// using block below disposes it.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		var disp = Disposable.Create(() => Screen.sleepTimeout = SleepTimeout.SystemSetting);

		// The guard, the loading indicator and the sleep setting are all released when the loop
		// ends, whether it finished or broke on an error.
		using (gblu)
		using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable())
		using (disp)
		{
			foreach(var model in models)
			{
				Debug.Log(model.SoundPath);
				// The error callback stores the exception in ex and the loop then stops, so later
				// chapters are not attempted. With three models and a failure on the second, the
				// third is skipped and none are removed from the list.
				yield return Observable.FromCoroutine<int>(observer => SingletonMonoBehaviour<CRISoundPlayer>.Instance.SoundDataLoad(model.SoundPath, observer))
									   .StartAsCoroutine((System.Exception obj) => ex = obj);
				if (ex != null) break;
			}
		}

		string message = ex == null ?
			SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("DialogText_SoundDownload_Success")
			: SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("DialogText_SoundDownload_Failed");

		DialogPresenter complete = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(
			Dialog.Single, new SingleDialogData() { text = message });
		yield return complete.WaitForDecide();
		SingletonMonoBehaviour<UIManager>.Instance.HideDialog();

		//削除して表示更新
		if (ex == null)
		{
			// Only the chapters passed in are removed; if none remain, Display builds no rows and
			// no download-all button.
			this._loadChapters.RemoveAll((x) => models.Contains(x));
			Display();
		}
	}

	public override IEnumerator OnPreShow()
	{
		this._loadChapters.Clear();
		yield return Observable.FromCoroutine<SortedDictionary<string, bool>>(observer => S3Loader.LoadCheck(Configs.STRAGE_URI,"Sound/soundlist.json",Application.persistentDataPath,S3Loader.SOUND_ADVENTURE, observer)).StartAsCoroutine
		(
			(loadedFlag)=>{
				foreach(var path in loadedFlag.Keys)
				{
					Debug.Log(path + "->"+loadedFlag[path]);
					// Paths already flagged as loaded need no download.
					if(loadedFlag[path])continue;
					// The first chapter with a matching SoundPath is taken; a path that no chapter
					// uses is ignored.
					var foundChapter = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterChapters.FirstOrDefault( x => x.SoundPath == path);
					if(foundChapter != null){
						this._loadChapters.Add(foundChapter);
					}
				}
			},
			(err) =>{
				// A failed check is only logged, which leaves _loadChapters empty and leads to the
				// exception below.
				Debug.LogError("advloadtest : " + err);
			}
		);

		if (this._loadChapters.Count <= 0)
		{
			// The localized no-file message is thrown out of this coroutine to whatever drives
			// OnPreShow.
			throw new System.Exception(SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("DialogText_SoundDownload_Error_NoFile"));
		}
	}

	protected override void OnShowStart()
	{
		base.OnShowStart();
		this.Display();
	}

	string IRightNavigationParts.GetTitle()
	{
		return SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("Title_Menu");
	}

	void IHelpParts.OnHelp()
	{
		Application.OpenURL("http://game-site.example/webview/help/menu.html#sub06");
	}

	string ILowerSubTitleParts.GetSubTitle()
	{
		return SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("SubTitle_SoundDownload");
	}

	void IBackButton.OnBack()
	{
		SingletonMonoBehaviour<UIManager>.Instance.HidePage();
	}

	BgEffectParts.ColorCategory IBgEffect.GetBgColor()
	{
		return BgEffectParts.ColorCategory.Red;
	}
}
