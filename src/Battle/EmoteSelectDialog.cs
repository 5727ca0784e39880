/*
 * Slide-in emote picker. Start records the frame's layout position as the target, sets an offset
 * start point and fills each select slot from the user's emote deck. Each show clears the
 * highlights and slides the frame from the start point to the target after the base fade. Cancel
 * or back records No and hides the dialog, while show start records Yes.
 */
using System.Linq;
using System.Security.Cryptography;
using Branch;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine;
using UniRx;
using UnityEngine.EventSystems;

namespace Battle
{
    public class EmoteSelectDialog : DialogPresenter, IBackButton
    {

        public GameObject m_Frame;
        public Vector3 m_BasePos;
        public Vector3 m_StartPos;

        /// <summary>
        /// Start-point offset from the frame's layout position. For example, a base of (0,0) gives
        /// a start of (-680,-230), and z keeps its serialized value.
        /// </summary>
        private const float START_OFS_X = -680.0f;
        private const float START_OFS_Y = -230.0f;

        public EmoteSelectObj[] m_SelectObjTBL;


        // Use this for initialization
        void Start()
        {
            m_BasePos = m_Frame.transform.localPosition;

            m_StartPos.x = m_BasePos.x + START_OFS_X;
            m_StartPos.y = m_BasePos.y + START_OFS_Y;

            m_Frame.transform.localPosition = m_StartPos;

            SetUpEmoteBtn();

        }

        //// エモートボタン初期化
        public void SetUpEmoteBtn()
        {
            int iEmote_NUM = UserDataRepository.Instance.emoteDeck.Length;

            // Only the first m_SelectObjTBL.Length deck entries get a slot. Extra deck entries are
            // skipped, and extra slots keep their previous setup.
            for (int i = 0; i < iEmote_NUM; i++)
            {
                if (m_SelectObjTBL.Length > i)
                {
                    int iEmoIDX = UserDataRepository.Instance.emoteDeck[i];

                    var masterEmote =
                        MasterDataRepository.Instance.master.MasterEmotes.FirstOrDefault(x => x.EmoteId == iEmoIDX);

                    // Each slot needs a child named EmoteBtn with an Image, and the emote icon
                    // loads into it asynchronously.
                    var BtnObj = m_SelectObjTBL[i].transform.Find("EmoteBtn").gameObject;

                    var emoteImg = BtnObj.GetComponent<Image>();
                    AssetLoader.Instance.SetTextureAsObservable(masterEmote.ImgPath, ImageSize.UnSpecified, emoteImg).Subscribe();

                    m_SelectObjTBL[i].SetUpInfo(masterEmote.EmoteId, masterEmote.IsVoice());

                }
            }

        }

        protected override Sequence GetShowSequence()
        {
            for (int i = 0; i < m_SelectObjTBL.Length; i++)
            {
                m_SelectObjTBL[i].ClrHiLight();
            }

            var s = base.GetShowSequence();

            // Hiding leaves the frame at its target, so resetting it to the start point before
            // appending the move makes every show slide in.
            m_Frame.transform.localPosition = m_StartPos;

            s.Append(m_Frame.transform.DOLocalMove(m_BasePos, 0.3f).SetEase(Ease.InOutQuart));

            return s;

        }

        protected override Sequence GetHideSequence()
        {
            var s = base.GetHideSequence();

            return s;

        }

        protected override void OnShowStart()
        {
            base.OnShowStart();

            _decisionType = DecisionType.Yes;
        }


        public void OnCancel()
        {
            _decisionType = DecisionType.No;

            UIManager.Instance.HideDialog();
        }

        void IBackButton.OnBack()
        {
            OnCancel();
        }

        public void SetDecisionYES()
        {
            this._decisionType = DecisionType.Yes;
        }
    }
}
