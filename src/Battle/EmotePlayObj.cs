/*
 * Shows an emote bubble for one side of a battle. Awake picks the frame by side and hides the
 * object, EmoteOn sets the sprite and shows it, and Update counts down DSP_TIME seconds before
 * hiding it again. Because the object is inactive from Awake on, Start first runs at the first
 * EmoteOn.
 */
using UnityEngine;

namespace Battle
{
    public class EmotePlayObj : MonoBehaviour
    {
        public GameObject m_Frame_R;
        public GameObject m_Frame_B;

        public SpriteRenderer m_Image;

        /// <summary>
        /// Seconds an emote stays visible. EmoteOn copies it into m_fDspTimer, so a new emote
        /// arriving while one is showing restarts the full time.
        /// </summary>
        public float   DSP_TIME = 3.0f;
        protected float m_fDspTimer = 0.0f;

        public bool     m_bPlayer = true;

        // Use this for initialization
        void Awake()
        {
            if (m_bPlayer == true)
            {
                m_Frame_R.SetActive(false);
                m_Frame_B.SetActive(true);

            }
            else
            {
                m_Frame_R.SetActive(true);
                m_Frame_B.SetActive(false);
            }

            this.transform.gameObject.SetActive(false);

        }

        private void Start()
        {
            // 対戦相手側のエモート吹き出しは少し高くする処理
            if( m_bPlayer == false && Configs.IS_TALL_DISPLAY == false )
            {
                // Opponent bubbles on non-tall displays are raised by 0.2 world units, and only
                // once, since Start runs once.
                Vector3 vPos = this.transform.position;
                vPos.y += 0.2f;
                this.transform.position = vPos;
            }
        }

        // Update is called once per frame
        void Update()
        {
            float fDltTime = Time.deltaTime;

            if (m_fDspTimer > 0.0f)
            {
                UpDateDisplay(fDltTime);
            }
            
        }

        private void UpDateDisplay(float fDltTime)
        {
            // Subtracts the frame time and then tests it. Clamping to zero keeps Update from
            // calling this again until EmoteOn resets the timer.
            if ((m_fDspTimer -= fDltTime) <= 0.0f)
            {
                m_fDspTimer = 0.0f;

                EmoteOFF();

                return;
            }
        }

        public void EmoteOn(Sprite Img)
        {
            if (m_Image != null)
            {
                m_Image.sprite = Img;
                m_fDspTimer = DSP_TIME;
                this.transform.gameObject.SetActive(true);
            }
        }

        public void EmoteOFF()
        {
            this.transform.gameObject.SetActive(false);
        }

    }

}
