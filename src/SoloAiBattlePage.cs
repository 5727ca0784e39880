/*
 * Runs the CPU battle selection page. Each of the three difficulty buttons starts StartAIBattle,
 * which holds the page guard and the loading overlay while BattleStarter starts an AI battle;
 * AiBattleCallback then loads the battle scene. OnShowStart clears the quest and result data and
 * marks the page type as Solo. Private helpers connect to PhotonNetwork, join a friend room by id,
 * and create a battle through ObservableClient before handing its id to BattleStarter.StartBattle.
 */
using Battle;
using Battle.Network;
using System;
using System.Collections;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
public class SoloAiBattlePage : PagePresenter, IRightNavigationParts, IHelpParts, ILowerSubTitleParts, IBackButton, IBgEffect
{
    #region SerialzieField

    /// <summary>
    /// CPU対戦
    /// </summary>
    [SerializeField]
    private Button _maniac;

    #endregion
    /// <summary>
    /// The extra difficulty buttons; Start maps each one to its AiBattleDifficulty value.
    /// </summary>
    [SerializeField]
    private Button _hard;
    [SerializeField]
    private Button _normal;

    #region Function

    /// <summary>
    /// 初期化
    /// </summary>
    void Start()
    {
        // ボタン押下
        _maniac.OnClickAsObservable()
            .Subscribe(_ =>
            {
                StartCoroutine(StartAIBattle(AiBattleDifficulty.Maniac));

            })
            .AddTo(gameObject);
        // ボタン押下
        _hard.OnClickAsObservable()
            .Subscribe(_ =>
            {
                StartCoroutine(StartAIBattle(AiBattleDifficulty.Hard));

            })
            .AddTo(gameObject);
        // ボタン押下
        _normal.OnClickAsObservable()
            .Subscribe(_ =>
            {
                StartCoroutine(StartAIBattle(AiBattleDifficulty.Normal));

            })
            .AddTo(gameObject);
    }

    /// <summary>
    /// Both disposables are released when the battle start finishes, the loading overlay first and
    /// the guard second.
    /// </summary>
    private IEnumerator StartAIBattle(AiBattleDifficulty type)
    {
        using (GetGuardDisposable())
        {
            using (LoadingManager.Instance.GetLoadingDisposable())
            {
                yield return BattleStarter.Instance.StartAiBattle(type, AiBattleCallback, BattleType.CPU);
            }
        }
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();

        // Runs on every show, so quest data, result data and the page type from an earlier visit
        // never carry over into the new battle.
        UserDataRepository.Instance.ResetQuestData();
        UserDataRepository.Instance.ResetResultData();
        UserDataRepository.Instance.isEventPageType = UserDataRepository.IsEventPageType.Solo;
    }

    private void StartAIBattle()
    {
        Debug.Log("Start AI Battle!!");

        StartCoroutine(_StartAIBattle(BattleType.CPU));
    }

    private void StartPVPBattle(string roomId)
    {
        StartCoroutine(_StartPVPBattle(BattleType.MATCH_ROOM, roomId));
    }



    /// <summary>
    /// Polls once per frame until connectedAndReady is true. When already connected, it returns at
    /// once without checking readiness.
    /// </summary>
    private IEnumerator _SetupPhoton()
    {
        if (!PhotonNetwork.connected)
        {
            PhotonManager.Instance.ConnectPhoton();

            while (!PhotonNetwork.connectedAndReady)
            {
                yield return null;
            }
        }
    }

    private IEnumerator _StartPVPBattle(BattleType type, string roomId)
    {
        // The connection must be ready before JoinFriendRoom is called, so this waits for the
        // setup coroutine to finish.
        yield return StartCoroutine(_SetupPhoton());

        Debug.Log("try connect room" + roomId);

        PhotonManager.Instance.JoinFriendRoom(roomId);
    }

    private IEnumerator _StartAIBattle(BattleType type)
    {
        // バトル情報取得
        var api = ObservableClient.CreateBattleAsync(type);

        yield return api;

        // On failure the error is only logged, and no battle id is stored.
        if (api.HasError)
        {
            Debug.LogError(api.Error);
            yield break;
        }
        Debug.Log(api.Result);

        // バトルIDを保存
        var battleId = api.Result.battle.current.battleId;
        // The id is stored in the repository before StartBattle runs, so it is already set when
        // the scene loads in the completion callback.
        UserDataRepository.Instance.battleId = battleId;
        Debug.Log("BattleId" + battleId);

        // BattleSceneに移動

        StartCoroutine(BattleStarter.Instance.StartBattle(battleId
            , () =>
            {
                SceneManager.LoadScene("Battle");
            }));
    }

    private void AiBattleCallback()
    {
        // The scene name comes from the Scene enum value's name.
        SceneManager.LoadScene(Scene.Battle.ToString());
    }


    #endregion

    #region Event

    // タイトル取得
    string IRightNavigationParts.GetTitle()
    {
        return LangaugeManager.Instance.LocalizeText("Title_Solo");
    }

    // ヘルプ表示
    void IHelpParts.OnHelp()
    {
        Application.OpenURL("http://help.example/webview/help/solo.html#sub04");
    }

    // サブタイトル
    string ILowerSubTitleParts.GetSubTitle()
    {
        return LangaugeManager.Instance.LocalizeText("SubTitle_AIBattle");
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
