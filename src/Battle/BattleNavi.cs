using Assets;
using System.Collections;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Battle
{
    /// <summary>
    /// The navigator who talks the player through tutorial battles: her line is shown while her
    /// voice plays.
    /// </summary>
    public class BattleNavi : MonoBehaviour
    {
        [SerializeField]
        private GameObject _navi;

        [SerializeField]
        private Text _message;

        public IEnumerator PlayNaviVoice(BattleAction action)
        {
            _message.text = action.message;
            _navi.SetActive(true);
            yield return SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlayVoiceAsObservable(action.cueName, action.cueSheet).StartAsCoroutine();
            _navi.SetActive(false);
        }
    }
}
