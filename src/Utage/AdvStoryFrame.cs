/*
 * A panel holding the story title that slides horizontally by its own width. FrameIn moves it
 * right and FrameOut moves it left.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Utage
{
    public class AdvStoryFrame : MonoBehaviour
    {
        /// <summary>
        /// フレームのRect
        /// </summary>
        [SerializeField] RectTransform frameRect;
        /// <summary>
        /// ストーリー名
        /// </summary>
        [SerializeField] Text storyName;
        /// <summary>
        /// アニメ秒数
        /// </summary>
        [SerializeField] public float frameAnimSec;

        /// <summary>
        /// フレームインアニメ
        /// </summary>
        public void FrameIn()
        {
            // The movement is relative. For example, at x = -400 with a width of 400, the panel
            // ends at 0, and FrameOut then returns it to -400. Two FrameIn calls in a row would
            // push it 800 to the right.
            frameRect
                .DOLocalMoveX(frameRect.localPosition.x + frameRect.sizeDelta.x, frameAnimSec)
                .SetEase(Ease.OutCirc);
        }

        /// <summary>
        /// フレームアウトアニメ
        /// </summary>
        public void FrameOut()
        {
            frameRect
                .DOLocalMoveX(frameRect.localPosition.x - frameRect.sizeDelta.x, frameAnimSec)
                .SetEase(Ease.OutCirc);
        }

        /// <summary>
        /// ストーリー名セットです
        /// </summary>
        public void SetStoryName(string strName)
        {
            storyName.text = strName;
        }
    }
}
