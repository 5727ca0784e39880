/*
 * Holds one emote slot's id and voice flag. On selection it closes the picker and sends that id
 * over the network.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using DG.Tweening;
using Branch;
using JetBrains.Annotations;


namespace Battle
{
    public class EmoteSelectObj : MonoBehaviour
    {
        public int m_iEmoteIDX = 0;

        public GameObject m_VoiceIcon;

        public void SetUpInfo(int IDX, bool bVoice)
        {
            if( m_VoiceIcon != null )
            {
                m_VoiceIcon.SetActive(bVoice);
            }

            m_iEmoteIDX = IDX;
        }


        public void SelectEmote()
        {
            var parent = this.transform.parent;
            // Expects the picker dialog on this object's grandparent. Cancelling records No and
            // hides the picker before the emote is sent.
            var x = parent.parent.GetComponent<EmoteSelectDialog>();

            x.OnCancel();

            Network.PhotonManager.Instance.SendEmotePlay(m_iEmoteIDX);

        }


        public void ClrHiLight()
        {
            var BtnObj = transform.Find("EmoteBtn").gameObject;
            var btnScript = BtnObj.GetComponent<UI_Button>();
            btnScript.ClrHiLight();

        }

    }
}
