/*
 * Slides the description text panel in and out with DOTween, in the same way as the character
 * animation. Slot 0 of rects is the hidden start position, slot 1 is the shown position, and slot
 * 2 is the transform that moves. Each wait and each entrance tween is skipped while
 * AdvCharaAppearance.IsSkip() is true.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using Utage;

[System.Serializable]
public class AdvCharaAppearanceDesc
{
    /// <summary>
    /// Needs at least three entries, because indexes 0, 1 and 2 are read directly.
    /// </summary>
    [SerializeField] RectTransform[] rects;
    [SerializeField] UnityEngine.UI.Text text;
    /** アニメ開始秒数 */
    [SerializeField]
    float animInSec;
    /** アニメ終了秒数 */
    [SerializeField]
    float animOutSec;
    /** アニメ秒数 */
    [SerializeField]
    float animSec;

    DG.Tweening.Sequence descSequence;

    /// <summary>
    /// 文字列の設定
    /// </summary>
    public void SetString(string str)
    {
        text.text = str;
    }

    public IEnumerator InAnim()
    {
        if (!AdvCharaAppearance.IsSkip())
        {
            yield return new WaitForSeconds(animInSec);
        }

        if (!AdvCharaAppearance.IsSkip())
        {
            var startRect = rects[1];
            var partsRect = rects[2];
            descSequence = DG.Tweening.DOTween.Sequence();
            // Although it is named startRect, slot 1 is the shown position the panel slides to.
            descSequence.Append(partsRect.DOMove(startRect.position, animSec).SetEase(DG.Tweening.Ease.InOutCirc));
        }
    }

    public IEnumerator OutAnim()
    {
        if (!AdvCharaAppearance.IsSkip())
        {
            yield return new WaitForSeconds(animOutSec);
        }

        // シーケンスを殺します
        if (descSequence != null)
        {
            // Stops a running entrance tween where it is, so the exit tween starts from the
            // current position.
            descSequence.Kill(false);
            descSequence = null;
        }

        if (!AdvCharaAppearance.IsSkip())
        {
            var startRect = rects[0];
            var partsRect = rects[2];

            descSequence = DG.Tweening.DOTween.Sequence();
            descSequence.Append(partsRect.DOMove(startRect.position, animSec).SetEase(DG.Tweening.Ease.InOutCirc));
            // In skip mode nothing is tweened, and SetStartPos below snaps the panel back to slot
            // 0.
            yield return new WaitForSeconds(animSec);
        }

        // シーケンスを殺します
        if (descSequence != null)
        {
            descSequence.Kill(false);
            descSequence = null;
        }
        // 開始位置セットです
        SetStartPos();
    }

    /// <summary>
    /// 開始位置セットです
    /// </summary>
    public void SetStartPos()
    {
        var startRect = rects[0];
        var partsRect = rects[2];
        partsRect.position = startRect.position;
    }
}
