/*
 * In the Title scene only, initializes the built-in sounds and then starts the first background
 * track; in any other scene the coroutine exits at once.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;
using System.Collections;
using UniRx;

public class TitleScene : MonoBehaviour
{
  IEnumerator Start()
  {
    if(SceneManager.GetActiveScene().name != Scene.Title.ToString()) yield break;

    SingletonMonoBehaviour<Assets.CRISoundPlayer>.Instance.BuiltInSoundInit();
    SingletonMonoBehaviour<Assets.CRISoundPlayer>.Instance.PlayBgm("BGM_01");
  }
}
