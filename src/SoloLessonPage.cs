/*
 * Runs the lesson list page. OnPreShow fetches the lessons, stores them in the repository and
 * sizes the scroll to the lesson count. Showing the page loads the Jun_1 Live2D model for partner
 * 6, and hiding it loads the user's own costume model back. StartLesson records the lesson id and
 * tutorial key, then starts a lesson battle under the guard and loading overlay; the completion
 * callback loads the battle scene, plays the lesson BGM and records the last page type.
 */
using Assets;
using Battle;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using UniRx;

/// <summary>
/// レッスンページクラス
/// </summary>
public class SoloLessonPage : PagePresenter, IRightNavigationParts, IHelpParts, ILowerSubTitleParts , IBackButton, IBgEffect
{
    #region SerialzieField

    /// <summary>
    /// インフィニットスクロールオブジェクト
    /// </summary>
    [SerializeField]
    private InfiniteScrollEx _scroll;

    [SerializeField]
    private GameObject _appealObject;

    #endregion

    /// <summary>
    /// Lv2プレイヤープレフキー
    /// </summary>
    private const string playerPrefKey = "CheckLesson";

    private int[] checkIds = { 1, 2, 3, 4, 5, 6, 7 };

    #region Function

    /// <summary>
    /// 表示更新処理
    /// </summary>
    private IEnumerator DisplayModelTask(string inCharName,int inPartnerID)
    {
        // Wraps the L2DDraw Load coroutine, which reports through an observer, so this task waits
        // until loading completes.
        yield return Observable.FromCoroutine<string>((observer, cancellationToken) =>
                SingletonMonoBehaviour<L2DDraw>.Instance.Load(inCharName, inPartnerID, observer, cancellationToken))
            .StartAsCoroutine();

    }

    /// <summary>
    /// レッスン開始
    /// </summary>
    /// <param name="model">チャレンジモデル</param>
    /// <returns>The go lesson.</returns>
    public IEnumerator StartLesson(LessonModel model)
    {
        // The id and tutorial key are stored before the battle starts; for example, lesson 7 gives
        // "lesson_007".
        UserDataRepository.Instance.lessonId = model.LessonId;
        UserDataRepository.Instance.tutorialKey = string.Format("lesson_{0:D3}", model.LessonId);

        using (GetGuardDisposable())
        {
            using (LoadingManager.Instance.GetLoadingDisposable())
            {
                yield return BattleStarter.Instance.StartLessonBattle(model.LessonId
                    ,() =>
                    {
						// The start event is tracked for every status except
						// GameConst.STATUS_ID_2.
						if(model.Status != GameConst.STATUS_ID_2)
						{
							AppsflyerSettings.OnTracking(AppsFlyerEventType.Lesson_Start, model.LessonId);
						}

                        // シーン移動
                        SceneManager.LoadScene(Scene.Battle.ToString());

                        // BMMは事前に鳴らしておく(事前仕様に変更になりました)ので、ここではレッスン用bgmだけ鳴らしたままにしておく
                        CRISoundPlayer.Instance.PlayBgm("BGM_19");

                        // シーンの遷移
                        UserDataRepository.Instance.lastPageType = UserDataRepository.LastPage_Type.Lesson;
                    }, BattleType.CPU_JUN_LESSON);
            }
        }
    }
    #endregion
    #region Event

    /// <summary>
    /// OnPreShow
    /// </summary>
    /// <returns>The show.</returns>
    public override IEnumerator OnPreShow()
    {
        var api = ObservableClient.Get<LessonResponse>("lesson", true);

        yield return api;

        // DialogHandler runs before the error check, so any failure is shown to the user before
        // the method returns with the scroll left unchanged.
        yield return ObservableClient.DialogHandler(api);

        if (api.HasError)
        {
            yield break;
        }

        UserDataRepository.Instance.lessonModel = api.Result.Lesson;
        // One scroll row is created per lesson.
        _scroll.RefreshItems(api.Result.Lesson.Length);
    }

    public override IEnumerator OnShowAwake()
    {
        yield return DisplayModelTask("Jun_1", 6);

        yield return new WaitForEndOfFrame();

        // Runs one frame after the model load, so the newly loaded model exists before the
        // cross-fade call.
        L2DCrossFade.Instance.CrossFadeDirect(false);
    }

    public override IEnumerator OnHideAwake()
    {
        // On hide, restores the Live2D model for the user's current costume and partner.
        yield return DisplayModelTask(UserDataRepository.Instance.common.GetCostumeMaster().Live2dPath
            , UserDataRepository.Instance.common.PartnerId);
    }

    string IRightNavigationParts.GetTitle()
    {
        return LangaugeManager.Instance.LocalizeText("Title_Lesson");
    }

    void IHelpParts.OnHelp()
    {
        Application.OpenURL("http://help.example/webview/help/solo.html#sub03");
    }

    string ILowerSubTitleParts.GetSubTitle()
    {
        return LangaugeManager.Instance.LocalizeText("SubTitle_Lesson");
    }

    void IBackButton.OnBack()
    {
        UIManager.Instance.HidePage();
    }

    BgEffectParts.ColorCategory IBgEffect.GetBgColor()
    {
        return BgEffectParts.ColorCategory.LightGreen;
    }

    #endregion
}
