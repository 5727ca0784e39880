/*
 * Runs the title screen. Before the page appears, OnPreShow asks the build endpoint whether the
 * service has ended, which is true on a 404 or when server time is at or past serviceEndTime. It
 * also sets the server environment and the networking AppID. OnShowStart resets asset bundles,
 * sound and labels, and OnShowComplete plays the intro animation, after which taps are accepted. A
 * panel tap runs LoadingTask, which checks service status again, shows the terms once, logs in,
 * fetches common data and then either asks for a user name or calls ShowPage. ShowPage routes by
 * tutorial stage to the adventure scene or the loading page.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System.Collections;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using Assets;

public class TitlePage : PagePresenter
{
    [SerializeField]
    GameObject _webviewProto;
    [SerializeField]
    Button _panel;
    [SerializeField]
    Button _menu;
    [SerializeField]
    Button _debug;
    [SerializeField]
    Button _debug2;
    [SerializeField]
    Animator _anim;
    [SerializeField]
    Text _userId;
    [SerializeField]
    Text _version;

    /// <summary>
    /// Set only after the intro animation has played through. The panel and menu clicks filter on
    /// it, so taps during the animation are dropped.
    /// </summary>
    bool _isFinishedDisplayAnimation = false;

    /// <summary>
    /// Re-entry guard for TitleTap and LoadingTask. It is set when a task starts, cleared at the
    /// end of ShowPage, and also cleared just before the service-end dialog.
    /// </summary>
    bool isTask = false;
    /// <summary>
    /// Set only by the development skip button; it makes ShowPage first post tutorial stage 10.
    /// </summary>
    bool isTutorialSkip = false;
    /// <summary>
    /// True after the build endpoint returns 404 or the server time reaches serviceEndTime. Taps
    /// then only show the closing notice, and the top menu receives this flag.
    /// </summary>
    bool isServerStop = false;

    /// <summary>
    /// Parsed with DateTime.Parse at each status check, so it must be in a format the current
    /// culture accepts. It is compared with the server timestamp, not the device clock.
    /// </summary>
    [SerializeField]
    string serviceEndTime = "2019/4/24 0:00:00";

    void Start()
    {
        //-- タップでシーン遷移
        _panel.OnClickAsObservable()
            .Where(_ => _isFinishedDisplayAnimation)
            .Subscribe(_ =>
             {
                //-- サーバーストップ時はリロード
                if (isServerStop)
                 {
                     // Once the service has ended, a tap only replays the closing notice instead
                     // of loading.
                     StartCoroutine(TitleTap());
                 }
                 else
                 {
                     StartCoroutine(LoadingTask());
                 }
             })
            .AddTo(gameObject);

        _menu.OnClickAsObservable()
            .Where(_ => _isFinishedDisplayAnimation)
            .Subscribe(_ =>
             {
                 // The top menu dialog gets the current stop flag and end time.
                 UIManager.Instance.ShowDialog(Dialog.TopMenu, new TopMenuDialogData() { isServerStop = isServerStop, serviceEndTime = serviceEndTime }, false);
             })
            .AddTo(gameObject);

        // The two development buttons are shown only when Configs.IsDevelop is set (see
        // OnShowStart). They are not gated by the intro animation.
        _debug.OnClickAsObservable()
            .Subscribe(_ => { StartCoroutine(OnTutorialSkip()); })
            .AddTo(gameObject);

        _debug2.OnClickAsObservable()
            .Subscribe(_ => { StartCoroutine(OnUserDelete()); })
            .AddTo(gameObject);
    }

    IEnumerator TitleTap()
    {
        // A tap while another task is running is ignored.
        if (isTask)
        {
            yield break;
        }

        //-- タスク開始
        isTask = true;

        //-- SE 
        if (CRISoundPlayer.Instance.isInit)
        {
            // Sound plays only once OnShowStart has initialised the player and set isInit.
            CRISoundPlayer.Instance.PlaySe("SE_66");
        }

        yield return ShowCloseDialog();

        //-- タスク終了
        isTask = false;
    }

    /// <summary>
    /// Shows the localized service-end message with error code 0, waits for the player's decision,
    /// then hides the dialog.
    /// </summary>
    IEnumerator ShowCloseDialog()
    {
        var dialog = UIManager.Instance.ShowDialog(Dialog.Single, new SingleDialogData()
            {
                errorCode = 0,
                text = LangaugeManager.Instance.LocalizeText("ServiceEndText")
            }, false);
        yield return dialog.WaitForDecide();
        UIManager.Instance.HideDialog();
    }

    /// <summary>
    /// ローディングタスク
    /// </summary>
    /// <returns>The task.</returns>
    IEnumerator LoadingTask()
    {
        // Same re-entry guard as TitleTap: a second tap during loading does nothing.
        if (isTask)
        {
            yield break;
        }

        //-- タスク開始
        isTask = true;

        //-- SE 
        if (CRISoundPlayer.Instance.isInit)
        {
            CRISoundPlayer.Instance.PlaySe("SE_66");
        }

        //-- サーバーステータス取得
        var timestamp = ObservableClient.Get<BuildResponse>("build", false);

        // The loading indicator is shown only while waiting for the build response; leaving the
        // using block releases it.
        using (LoadingManager.Instance.GetLoadingDisposable())
        {
            yield return timestamp;
        }

        // Errors other than a 404 fall through, and loading continues as if the service were
        // running.
        if (timestamp.HasError)
        {
            // A 404 means the service has ended. The task guard is cleared first, the closing
            // dialog is shown, and isServerStop sends later taps to TitleTap.
            if (timestamp.Error.Message.StartsWith("404"))
            {
                isTask = false;
                yield return ShowCloseDialog();
                isServerStop = true;
                yield break;
            }
        }
        else
        {
            var serverDateTime = UserDataRepository.Instance.GetDateTime(timestamp.Result.Timestamp);
            var serviceEndDateTime = System.DateTime.Parse(serviceEndTime);

            // Equal counts as ended: a server time exactly equal to serviceEndDateTime takes the
            // service-end path.
            if (serviceEndDateTime <= serverDateTime)
            {
                //-- サービス終了の場合はサーバーステータス切り替えのみ
                isTask = false;
                yield return ShowCloseDialog();
                isServerStop = true;
                yield break;
            }
        }

        //  利用規約表示
        if (PlayerPrefs.GetInt("prefix_playerprefs_agreement", 0) == 0)
        {
            // The terms dialog appears only while the agreement pref is 0 or unset. OnPreShow
            // reads the same key to hide the menu.
            var dialog = UIManager.Instance.ShowDialog(Dialog.AgreementWebView, new AgreementWebViewDialogData()
                {
                    title = "利用規約",
                    url = "http://legal.terms.example/webview/legal/kiyaku.html"
                }, false);

            yield return dialog.WaitForDecide();

            // Declining reloads the title scene and restarts the whole flow. Accepting stores 1,
            // so the dialog is not shown again.
            if (dialog.decisionType == DecisionType.No)
            {
                SceneManager.LoadScene(Scene.Title.ToString());
                yield break;
            }
            else
            {
                PlayerPrefs.SetInt("prefix_playerprefs_agreement", 1);
            }
        }

        // LoginTask reports failure only through its callback, so the captured exception is
        // rethrown here to stop this coroutine.
        using (GetGuardDisposable())
        {
            //-- サーバに認証
            System.Exception err = null;
            yield return UserDataRepository.Instance.LoginTask((ex) => err = ex);
            if (err != null) { throw err; }
        }

        //-- API 取得
        var api = ObservableClient.Get<CommonResponse>("commons", false);

        yield return api;

        // On failure the error dialog runs and the task ends here.
        if (api.HasError)
        {
            yield return ObservableClient.DialogHandler<CommonResponse>(api, false);
            yield break;
        }

        // Tutorial stage 0 or lower sends the player to the name dialog first; every other stage
        // goes straight to ShowPage.
        if (UserDataRepository.Instance.common.Tutorial < 1)
        {
            //-- チュートリアルを始めていない
            yield return OnNameChangeTask();
        }
        else
        {
            //-- チュートリアルが１以上？
            StartCoroutine(ShowPage());
        }    
    }

    /// <summary>
    /// ユーザー名変更チュートリアルダイアログ
    /// </summary>
    /// <returns>The task.</returns>
    IEnumerator OnNameChangeTask()
    {
        //-- ダイアログを表示
        var dialog = UIManager.Instance.ShowDialog(Dialog.Input, new InputDialogData(){
            title = LangaugeManager.Instance.LocalizeText("DialogTitle_ChangeUserName"),
            introText = LangaugeManager.Instance.LocalizeText("DialogText_ChangeUserName"),
            initialValue = "ミナト",
            maxLength = 8}, false);

        // The input dialog is prefilled with a default name and limited to 8 characters. The
        // entered text is read afterwards from editingString.
        yield return dialog.WaitForDecide();

        UIManager.Instance.HideDialog();
        //-- 名前を保存

        //-- 送信データ
        var data = new System.Collections.Generic.Dictionary<string, string>();
        // Posts the chosen name together with tutorial stage 1.
        data.Add("name", UserDataRepository.Instance.editingString);
        data.Add("tutorial", 1.ToString());

        //-- API 取得
        var api = ObservableClient.Post<CommonResponse>("commons", data, false);

        using (GetGuardDisposable())
        {
            yield return api;
        }

        //-- 失敗したら再試行
        if (api.HasError)
        {
            yield return ObservableClient.DialogHandler<CommonResponse>(api, false);
            // On failure, after the error dialog, the whole name dialog restarts in a new
            // coroutine. Retries repeat until the post succeeds.
            StartCoroutine(OnNameChangeTask());
            yield break;
        }

        //-- ユーザーデータ保存
        UserDataRepository.Instance.common.Name = UserDataRepository.Instance.editingString;
        // The stage is taken from the server's response, not from the value posted.
        UserDataRepository.Instance.common.Tutorial = api.Result.Commons.Tutorial;

        // Appsflyer
        AppsflyerSettings.OnTracking(AppsFlyerEventType.Tutorial_InputName);

        // ShowPage runs as a separate coroutine, and this one ends.
        StartCoroutine(ShowPage());
    }

    IEnumerator ShowPage()
    {
        // Development skip: posts stage 10, and updates the local stage only when the post
        // succeeds. A failed post leaves the earlier stage unchanged.
        if (isTutorialSkip)
        {
            //-- 送信データ
            var data = new System.Collections.Generic.Dictionary<string, string>();
            data.Add("tutorial", 10.ToString());

            //-- API 取得
            var api = ObservableClient.Post<CommonResponse>("commons", data, false);

            using (GetGuardDisposable())
            {
                yield return api;
            }
            if (!api.HasError) UserDataRepository.Instance.common.Tutorial = 10;
        }

        //-- マスタ来るまで時間が掛かる
        using (LoadingManager.Instance.GetLoadingDisposable())
        {
            // All master data is loaded before routing, behind the loading indicator.
            yield return MasterDataRepository.Instance.MasterDataLoadAll(null);
        }

        // Stages 1 to 3 start the first main-story quest in the adventure scene. Any other stage
        // goes to the loading page, possibly after a download confirmation.
        switch (UserDataRepository.Instance.common.Tutorial)
        {
            case 1:
            case 2:
            case 3:
                using (LoadingManager.Instance.GetLoadingDisposable())
                {
                    UserDataRepository.Instance.tutorialKey = "tutorial_001";

                    var mainStoryApi = ObservableClient.Get<QuestResponse>("story/main", false);
                    yield return mainStoryApi;

                    // DialogHandler is awaited on every result, failed or not, before the error
                    // check ends this branch.
                    yield return ObservableClient.DialogHandler<QuestResponse>(mainStoryApi, false);

                    if (mainStoryApi.HasError)
                    {
                        yield break;
                    }

                    UserDataRepository.Instance.quests = mainStoryApi.Result.Quests;

                    // The quest with id 1 is the tutorial quest; its id builds the start path,
                    // e.g. story/start/main/1.
                    var quest = UserDataRepository.Instance.quests.FirstOrDefault(x => x.QuestId == 1);

                    UserDataRepository.Instance.SetQuestData(quest);

                    var storyApi = ObservableClient.Get<QuestStartResponse>(string.Format("story/start/main/{0}", quest.QuestId), false);
                    yield return storyApi;

                    yield return ObservableClient.DialogHandler<QuestStartResponse>(storyApi, false);

                    if (storyApi.HasError)
                    {
                        yield break;
                    }

                    // Appsflyer
                    if (quest.State != QuestStatus.Complete)
                    {
                        AppsflyerSettings.OnTracking(AppsFlyerEventType.Story_Start, quest.QuestId);
                    }

                    // The token from the start response is stored in the repository before the
                    // scene change.
                    UserDataRepository.Instance.token = storyApi.Result.Quests.Token;

                    // Only stage 3 leaves mustPlayEndAdv unchanged; stages 1 and 2 clear it.
                    if (UserDataRepository.Instance.common.Tutorial != 3)
                    {
                        UserDataRepository.Instance.mustPlayEndAdv = false;
                    }

                    //-- シーン遷移
                    SceneManager.LoadScene(Scene.Adventure.ToString());

                    CRISoundPlayer.Instance.BGMStop();
                }
                break;
            default:
                string text = string.Empty;


                // Stage 4 always asks to confirm the download. Other stages ask only when no Patch
                // pref is stored. The size argument is formatted into the localized message.
                switch (UserDataRepository.Instance.common.Tutorial)
                {
                    case 4:
                        //-- ●●●●MB データをダウンロードします。よろしいですか？
                        text = string.Format(LangaugeManager.Instance.LocalizeText("DialogText_DataDownload"), "830");
                        break;
                    default:
                        if (string.IsNullOrEmpty(PlayerPrefs.GetString("Patch")))
                        {
                            //-- ●●●●MB データをダウンロードします。よろしいですか？
                            text = string.Format(LangaugeManager.Instance.LocalizeText("DialogText_DataDownload"), "830");
                        }
                        break;
                }

                // An empty text means no confirmation is needed, and the flow goes straight to the
                // loading page.
                if(!string.IsNullOrEmpty(text)){
                    var dialog = UIManager.Instance.ShowDialog(Dialog.Confirm, new ConfirmDialogData()
                        {
                            text = text
                        }, false);

                    yield return dialog.WaitForDecide();

                    UIManager.Instance.HideDialog();

                    // Declining the download reloads the title scene instead of continuing.
                    if (dialog.decisionType == DecisionType.No)
                    {
                        SceneManager.LoadScene(Scene.Title.ToString());
                        yield break;
                    }
                }

                UIManager.Instance.ShowPage(Page.Loading, false, null);
                break;
        }

        // Reached after either branch unless it returned early; it clears the re-entry guard.
        isTask = false;
    }

    IEnumerator OnDisplayTask()
    {
        //-- スプラッシュ終了を検知
        yield return new WaitUntil(() => SplashScreen.isFinished);

        //-- アニメーション開始
        _anim.Play("top_begin_animation");
        // Waits until the first layer's state has played once (normalizedTime reaches 1), then
        // enables tap handling.
        yield return new WaitWhile(()=>_anim.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f);
        _isFinishedDisplayAnimation = true;
    }

    public override IEnumerator OnPreShow()
    {
        // Each showing starts with the task guard cleared, then checks service status.
        isTask = false;

        //-- サーバーステータス取得
        var api = ObservableClient.Get<BuildResponse>("build", false);

        using (LoadingManager.Instance.GetLoadingDisposable())
        {
            yield return api;
        }


        if (api.HasError)
        {
            // A 404 marks the service stopped without throwing. Any other error throws
            // ReturnTitleException.
            if (api.Error.Message.StartsWith("404"))
            {
                Debug.Log(api.Error.Message);
                isServerStop = true;
            }
            else
            {
                Debug.Log(api.Error.Message);
                throw new ObservableClient.ReturnTitleException(api.Error.Message);
            }
        }
        else
        {
            var serverDateTime = UserDataRepository.Instance.GetDateTime(api.Result.Timestamp);
            var serviceEndDateTime = System.DateTime.Parse(serviceEndTime);

            // Same rule as LoadingTask: a server time at or past the end time stops the service.
            if (serviceEndDateTime <= serverDateTime)
            {
                isServerStop = true;
            }
            else
            {
                isServerStop = false;
                // With the Debug connection setting, the server's build value is ignored and only
                // the development networking AppID is set.
                if (ApplicationSettings.Instance.ConnectServer == ConnectServerType.Debug)
                {
                    //-- デバッグ環境
                    Debug.Log("デバッグ環境");
                    PhotonNetwork.PhotonServerSettings.AppID = "PHOTON_APP_ID_DEVELOP";
                }
                else
                {
                    //-- サーバーステータスが違う場合は切り替え
                    switch (api.Result.Build)
                    {
                        case 2:
                            Debug.Log("開発に切り替え");
                            ApplicationSettings.Instance.ConnectServer = ConnectServerType.Develop;
                            //photonサーバー変更
                            PhotonNetwork.PhotonServerSettings.AppID = "PHOTON_APP_ID_DEVELOP";
                            break;
                        case 5:
                            Debug.Log("ステージングに切り替え");
                            ApplicationSettings.Instance.ConnectServer = ConnectServerType.Staging;
                            //photonサーバー変更
                            PhotonNetwork.PhotonServerSettings.AppID = "PHOTON_APP_ID_DEVELOP";
                            break;
                        case 7:
                            Debug.Log("審査に切り替え");
                            ApplicationSettings.Instance.ConnectServer = ConnectServerType.Examination;
                            //photonサーバー変更
                            PhotonNetwork.PhotonServerSettings.AppID = "PHOTON_APP_ID_EXAMINATION";
                            break;
                        case 10:
                            Debug.Log("本番に切り替え");
                            ApplicationSettings.Instance.ConnectServer = ConnectServerType.Product;
                            //photonサーバー変更
                            PhotonNetwork.PhotonServerSettings.AppID = "PHOTON_APP_ID_PRODUCT";
                            break;
                        default:
                            ApplicationSettings.Instance.ConnectServer = ConnectServerType.Product;
                            //photonサーバー変更
                            PhotonNetwork.PhotonServerSettings.AppID = "PHOTON_APP_ID_PRODUCT";
                            break;
                    }
                }
            }
        }

        // The top menu stays hidden until the terms have been agreed to.
        if (PlayerPrefs.GetInt("prefix_playerprefs_agreement", 0) != 1)
        {
            _menu.gameObject.SetActive(false);
        }
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();

        // The development buttons are visible only in develop builds.
        _debug.gameObject.SetActive(Configs.IsDevelop);
        _debug2.gameObject.SetActive(Configs.IsDevelop);

        //-- 全てのアセットバンドは解放
        AssetBundle.UnloadAllAssetBundles(true);
        // Passing true also unloads objects loaded from the bundles. The manager's dictionary is
        // cleared so it no longer refers to unloaded bundles.
        AssetBundleManager.Instance.bundleDic.Clear();



        //-- アニメーションオブジェクトを出す
        _anim.gameObject.SetActive(true);

        // The user id label shows an empty id when no player id has been stored yet.
        _userId.text = string.Format(LangaugeManager.Instance.LocalizeText("TitlePage_Format_UserId"), PlayerPrefs.GetString("prefix_playerprefs_playerid", string.Empty));
        _version.text = string.Format(LangaugeManager.Instance.LocalizeText("TitlePage_Format_Version"), Application.version);

        //-- 課金処理初期化
        PurchaseManager.Instance.Initialize();

        //-- 最初にSEやBGMを読み込む
        CRISoundPlayer.Instance.ClearCueSheet();
        CRISoundPlayer.Instance.BuiltInSoundInit();
        // Setting isInit here is what allows the tap handlers to play their sound effect.
        CRISoundPlayer.Instance.isInit = true;

        // The repository timestamp is reset to 0 each time the title is shown.
        UserDataRepository.Instance.timestamp = 0;
    }

    protected override void OnShowComplete()
    {
        base.OnShowComplete();

        // The intro animation starts once the page has fully shown, and it first waits for the
        // splash screen.
        StartCoroutine(OnDisplayTask());



    }

    protected override void OnHideComplete()
    {
        base.OnHideComplete();
        // The animation object is turned off on hide and back on in OnShowStart.
        _anim.gameObject.SetActive(false);
    }

    /// <summary>
    /// Development skip: hides its button, sets the task guard, logs in and marks the terms agreed.
    /// It then sets isTutorialSkip so that ShowPage posts stage 10.
    /// </summary>
    public IEnumerator OnTutorialSkip()
    {
        _debug.gameObject.SetActive(false);
        isTask = true;

        //-- サーバに認証
        System.Exception err = null;
        yield return UserDataRepository.Instance.LoginTask((ex) => err = ex);
        if (err != null) { throw err; }

        PlayerPrefs.SetInt("prefix_playerprefs_agreement", 1);

        isTutorialSkip = true;

        Debug.Log("チュートリアルスキップ");
        if (CRISoundPlayer.Instance.isInit)
        {
            CRISoundPlayer.Instance.PlaySe("SE_66");
        }

        StartCoroutine(ShowPage());
    }

    IEnumerator OnUserDelete()
    {
        // Removes the stored player id, uuid and panel mission status, then returns to the title
        // with a message.
        PlayerPrefs.DeleteKey("prefix_playerprefs_playerid");
        PlayerPrefs.DeleteKey("PanelMissionStatus");
        PlayerPrefs.DeleteKey("prefix_playerprefs_uuid");

        yield return ChangeSceneTitle("ユーザデータを削除しました。", ErrorType.InvalidParameter);
    }

    void DeleteCacheFiles(string path)
    {
        // Deletes only files directly inside the folder; subfolders and their contents are kept.
        System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(path);
        foreach (System.IO.FileInfo fi in di.GetFiles())
        {
            fi.Delete();
        }
    }

    void DeleteCacheDirectory(string path)
    {
        // Recursive delete removes the folder and everything below it.
        System.IO.Directory.Delete(path, true);
    }
}
