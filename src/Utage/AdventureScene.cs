/*
 * Plays a Utage scenario for the current main quest, partner quest or event, then reports story
 * progress and loads the next scene. Start builds an AdvStruct, boots the engine while a loading
 * handle is held, and gets the start or end label from SetScenario. The mustPlayEndAdv flag
 * carries state from a start-scenario run to the later end-scenario run. When the scenario ends,
 * ServerRequest reports progress, SetTutorialFlag may advance the tutorial, and GetNextScene picks
 * Battle, Home or EndAdventure. With _isDebugPlay set, the flow stops once the scenario has
 * started.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utage;

namespace Utage
{
  public class AdventureScene : MonoBehaviour
  {
    /// <summary>
    /// Labels and quest facts gathered once by GetAdvStruct; isClear is true when the quest State
    /// is 2.
    /// </summary>
    public struct AdvStruct
    {
      public string startAdv;
      public string endAdv;
      public bool isPlayAdvOnly;
      public bool isPartnerQuest;
      public int questId;
      public bool isClear;
    }

    [SerializeField]
    Button _skip;

    [SerializeField]
    bool _isDebugPlay;
    [SerializeField]
    string _debugScenarioLabel;

    /// <summary>
    /// Each access searches the scene with FindObjectOfType, so it is null until the engine object
    /// exists; InitAdventure waits for that.
    /// </summary>
    AdvEngine _engine {
      get { return FindObjectOfType<AdvEngine>(); }
    }
    AdvEngineStarter _starter {
      get { return FindObjectOfType<AdvEngineStarter>(); }
    }

    IEnumerator Start()
    {
      UserDataRepository.Instance.AdvPlayingBgm = string.Empty;
      var advStruct = GetAdvStruct();
      // The loading handle is held until the scenario has started and the skip button is wired,
      // and it is released when the using block ends.
      using (LoadingManager.Instance.GetLoadingDisposable())
      {
        yield return InitAdventure();

        var scenariolabel = string.Empty;
        SetScenario(ref advStruct, ref scenariolabel);
        Debug.Log(scenariolabel);

        // StartGame waits until the label's scenario data has loaded. The label comes from
        // SetScenario and depends on mustPlayEndAdv at that moment.
        yield return new WaitUntil(() => _engine.DataManager.IsLoadEndScenarioLabel(scenariolabel));

        _engine.StartGame(scenariolabel);
        _skip.OnClickAsObservable()
             .Subscribe(_ => _engine.Config.IsSkip = true)
             .AddTo(gameObject);
      }

      if (!_isDebugPlay)
      {
        yield return new WaitUntil(() => _engine.IsEndScenario);

        yield return ServerRequest(advStruct);

        SingletonMonoBehaviour<Assets.CRISoundPlayer>.Instance.StopSe();
        SingletonMonoBehaviour<Assets.CRISoundPlayer>.Instance.StopListVoice();

        // Both calls read mustPlayEndAdv after SetScenario changed it. After a start scenario that
        // has an end label, the value is true, so a play-only or view-mode run goes to
        // EndAdventure.
        SetTutorialFlag(advStruct.isPlayAdvOnly, UserDataRepository.Instance.mustPlayEndAdv);
        SceneManager.LoadScene(GetNextScene(advStruct.isPlayAdvOnly, UserDataRepository.Instance.mustPlayEndAdv).ToString());
      }
    }

    IEnumerator InitAdventure()
    {
      // Scenario data is fetched from the storage URI plus "_UtageOutput/", and a load error is
      // only logged. Then the code waits for the engine object to appear and for boot loading to
      // end.
      _starter.ServerUrl = Configs.STRAGE_URI + "_UtageOutput/";
      yield return _starter.LoadEngineAsync(() => { Debug.LogError("Load Error"); });
      yield return new WaitUntil(() => _engine != null);
      yield return new WaitWhile(() => _engine.IsWaitBootLoading);
    }

    void SetScenario(ref AdvStruct advStruct, ref string scenariolabel)
    {
      // When an end scenario is owed, the flag is consumed and the run is marked play-only.
      // Example: a run whose endAdv is "E" sets the flag and plays startAdv; the next run plays
      // "E" and clears the flag.
      if (UserDataRepository.Instance.mustPlayEndAdv)
      {
        UserDataRepository.Instance.mustPlayEndAdv = false;
        scenariolabel = advStruct.endAdv;
        advStruct.isPlayAdvOnly = true;
      }
      else
      {
        UserDataRepository.Instance.mustPlayEndAdv = !string.IsNullOrEmpty(advStruct.endAdv);
        scenariolabel = advStruct.startAdv;
      }
    }

    IEnumerator ServerRequest(AdvStruct advStruct)
    {
      // Event scenarios make no server request.
      if (!string.IsNullOrEmpty(UserDataRepository.Instance.playingEventAdv)) yield break;

      var progress = 0;
      // progress stays 0, and nothing is sent, in viewAdvMode or when a play-only run still owes
      // an end scenario. Otherwise, non-play-only runs send 1 and play-only runs send 4. Tracking
      // and isStoryAppeal fire only for uncleared quests, and isStoryAppeal only for main quest 2.
      if (!UserDataRepository.Instance.viewAdvMode)
      {
        if (!advStruct.isPlayAdvOnly)
        {
          progress = 1;
          if (!advStruct.isClear)
          {
            AppsflyerSettings.OnTracking(advStruct.isPartnerQuest ? AppsFlyerEventType.Stage_Partner : AppsFlyerEventType.Stage_Main, advStruct.questId);
            if(!advStruct.isPartnerQuest && advStruct.questId == 2)
            {
              UserDataRepository.Instance.isStoryAppeal = true;
            }
          }
        }
        else if (!UserDataRepository.Instance.mustPlayEndAdv)
        {
          progress = 4;
          if (!advStruct.isClear)
          {
            AppsflyerSettings.OnTracking(advStruct.isPartnerQuest ? AppsFlyerEventType.Story_PartnerCharacter : AppsFlyerEventType.Story_MainCharacter, advStruct.questId);
            if (!advStruct.isPartnerQuest && advStruct.questId == 2)
            {
              UserDataRepository.Instance.isStoryAppeal = true;
            }
          }
        }
      }

      if (progress == 1)
      {
        // process 1 : シナリオを読んだ
        var api = ObservableClient.Get<StoryProgressResponse>(string.Format("story/progress/{0}/1", UserDataRepository.Instance.token));
        yield return api;
        // DialogHandler is awaited even on success. On error the scene switches to Home, and
        // StopAllCoroutines also ends Start, so its own scene load never runs.
        yield return ObservableClient.DialogHandler(api);

        if (api.HasError)
        {
          SceneManager.LoadScene(Scene.Home.ToString());
          StopAllCoroutines();
          yield break;
        }

        // This path runs under the same conditions in which GetNextScene returns Battle.
        UserDataRepository.Instance.battleId = api.Result.Story.BattleId;
      }
      else if (progress == 4)
      {
        // process 4 : シナリオ読み → バトルまでを終えた
        var api = ObservableClient.Get<StoryBattleResultResponse>(string.Format("story/progress/{0}/4", UserDataRepository.Instance.token));
        yield return api;
        yield return ObservableClient.DialogHandler(api);

        if (api.HasError)
        {
          SceneManager.LoadScene(Scene.Home.ToString());
          StopAllCoroutines();
          yield break;
        }
      }
    }

    void SetLetterBox()
    {
      var list = FindObjectsOfType<LetterBoxCamera>();

      foreach (var element in list)
      {
        element.IsFlexible = true;
        element.MaxHeight = Screen.height;
        element.MaxWidth = Screen.width;
      }
    }

    /// <summary>
    /// Checks the sources in a fixed order: main quest, then partner quest, then the event label,
    /// and the first one present wins. With none, it logs an error and returns a default struct
    /// whose labels are null.
    /// </summary>
    AdvStruct GetAdvStruct()
    {
      if (UserDataRepository.Instance.playingQuest != null)
      {
        return new AdvStruct()
        {
          startAdv = UserDataRepository.Instance.playingQuest.GetQuestMaster().StartAdv,
          endAdv = UserDataRepository.Instance.playingQuest.GetQuestMaster().EndAdv,
          isPlayAdvOnly = UserDataRepository.Instance.playingQuest.IsPlayAdvOnly(),
          isPartnerQuest = false,
          questId = UserDataRepository.Instance.playingQuest.QuestId,
          isClear = UserDataRepository.Instance.playingQuest.State == 2
        };
      }

      if (UserDataRepository.Instance.playingPartnerQuest != null)
      {
        return new AdvStruct()
        {
          startAdv = UserDataRepository.Instance.playingPartnerQuest.GetQuestMaster().StartAdv,
          endAdv = UserDataRepository.Instance.playingPartnerQuest.GetQuestMaster().EndAdv,
          isPlayAdvOnly = UserDataRepository.Instance.playingPartnerQuest.IsPlayAdvOnly(),
          isPartnerQuest = true,
          questId = UserDataRepository.Instance.playingPartnerQuest.QuestId,
          isClear = UserDataRepository.Instance.playingPartnerQuest.State == 2
        };
      }

      if (!string.IsNullOrEmpty(UserDataRepository.Instance.playingEventAdv))
      {
        return new AdvStruct()
        {
          startAdv = UserDataRepository.Instance.playingEventAdv,
          endAdv = string.Empty,
          isPartnerQuest = false,
          isPlayAdvOnly = true,
          questId = 0,
          isClear = false
        };
      }

      Debug.LogError("Not Found Playable Scenario!");
      return new AdvStruct();
    }

    /// <summary>
    /// Play-only and view-mode runs go to EndAdventure when an end scenario is still owed, and to
    /// Home otherwise; all other runs go to Battle.
    /// </summary>
    Scene GetNextScene(bool isPlayAdvOnly, bool mustPlayEndAdv)
    {
      if (isPlayAdvOnly || UserDataRepository.Instance.viewAdvMode)
      {
        return mustPlayEndAdv ? Scene.EndAdventure : Scene.Home;
      }
      else
      {
        return Scene.Battle;
      }
    }

    void SetTutorialFlag(bool isPlayAdvOnly, bool mustPlayEndAdv)
    {
      // The tutorial advances to GachaQuestClear only when a tutorialKey is set, the current value
      // is below it, and this was a play-only run with no end scenario pending. It is tracked once
      // at that moment.
      if (!string.IsNullOrEmpty(UserDataRepository.Instance.tutorialKey) &&
          UserDataRepository.Instance.common.Tutorial < (int)TutorialType.GachaQuestClear
          && isPlayAdvOnly && !mustPlayEndAdv)
      {
        UserDataRepository.Instance.common.Tutorial = (int)TutorialType.GachaQuestClear;
        AppsflyerSettings.OnTracking(AppsFlyerEventType.Tutorial_Story);
      }
    }
  }
}
