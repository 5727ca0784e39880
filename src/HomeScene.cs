/*
 * Runs when the Home scene starts. It picks the background track by tutorial progress and clears
 * quest, result and event state in UserDataRepository. While the tutorial value is not 10, it also
 * posts that value to the "commons" endpoint and stores the returned common data. Multi-touch is
 * off while this component is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class HomeScene : MonoBehaviour {

  const int TUTORIAL_COMPLETED = 10;

  IEnumerator Start()
  {
    // In any scene other than Home the coroutine exits at once.
    if (SceneManager.GetActiveScene().name != Scene.Home.ToString()) yield break;

    // Below 10 the first track plays immediately. At 10 or above, the code waits until the sound
    // player reports isInit before playing the second track.
    if (UserDataRepository.Instance.common.Tutorial < TUTORIAL_COMPLETED)
    {
      SingletonMonoBehaviour<Assets.CRISoundPlayer>.Instance.PlayBgm("BGM_01", true);
    }
    else
    {
      yield return new WaitUntil(() => SingletonMonoBehaviour<Assets.CRISoundPlayer>.Instance.isInit);
      SingletonMonoBehaviour<Assets.CRISoundPlayer>.Instance.PlayBgm("BGM_02", true);
    }

    UserDataRepository.Instance.ResetQuestData();
    UserDataRepository.Instance.ResetResultData();
    UserDataRepository.Instance.mustPlayEndAdv = false;
    UserDataRepository.Instance.isEventPageType = 0;
    UserDataRepository.Instance.tutorialKey = string.Empty;
    UserDataRepository.Instance.playingEventAdv = string.Empty;

    // Uses != rather than <, so a tutorial value above 10 is also sent to the server.
    if (UserDataRepository.Instance.common.Tutorial != TUTORIAL_COMPLETED)
    {
      var data = new Dictionary<string, string>
      {
        { "tutorial", UserDataRepository.Instance.common.Tutorial.ToString() }
      };
      var api = ObservableClient.Post<CommonResponse>("commons", data);
      yield return api;

      // On error, the dialog handler is awaited and the stored common data is left as it was.
      if (api.HasError)
      {
        yield return ObservableClient.DialogHandler(api);
        yield break;
      }

      UserDataRepository.Instance.common = api.Result.Commons;
      UserDataRepository.Instance.common.Tutorial = api.Result.Commons.Tutorial;
    }
  }

  void OnEnable()
  {
    // OnDisable turns multi-touch back on, so the setting applies only while this component is
    // enabled.
    Input.multiTouchEnabled = false;
  }

  void OnDisable()
  {
    Input.multiTouchEnabled = true;
  }
}
