/*
 * Runs the character-appearance slide animation with DOTween and loads the character and shadow
 * textures. InAnim and OutAnim are coroutines that read three rect slots: 0 is the start pose, 1
 * is the target pose, and 2 is the pair of transforms that actually moves. At every wait, the code
 * checks AdvCharaAppearance.IsSkip() and skips the wait when skipping is on. The two stored
 * sequences let OutAnim stop an entrance tween that is still running.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Utage;

/// <summary>
/// Serialized so it can be set up in the inspector. rects must hold at least three entries, because
/// every method indexes 0, 1 and 2.
/// </summary>
[System.Serializable]
public class AdvCharaAppearanceChara
{
    /** キャラクター座標 */
    [SerializeField] AdvCharaAppearanceCharaRect[] rects;
    /** アニメ開始秒数 */
    [SerializeField] float animInSec;
    /** アニメ終了秒数 */
    [SerializeField] float animOutSec;
    /** キャラクターのアニメ秒数 */
    [SerializeField] float charaAnimSec;
    /** シャドウアニメ秒数 */
    [SerializeField] float shadowAnimSec;
    /** 影アニメを始めるまでの秒数 */
    [SerializeField] float waitShadowAnimSec;
    /** キャラクター */
    [SerializeField] RawImage charaImage;
    /** 影 */
    [SerializeField] RawImage shadowImage;

    /// <summary>
    /// Kept across calls so OutAnim can kill an entrance tween that is still running before it
    /// starts its own.
    /// </summary>
    Sequence charaSequence;
    Sequence shadowSequence;

    /** キャラクター画像のパス */
    const string imagePath = "Chara/story_chara_";

    public IEnumerator InAnim()
    {
        if (!AdvCharaAppearance.IsSkip())
        {
            yield return new WaitForSeconds(animInSec);
        }

        // 目的
        var endRect = rects[1];

        // パーツ
        var partsRect = rects[2];

        // スキップ確認
        if (!AdvCharaAppearance.IsSkip())
        {
            charaSequence = DOTween.Sequence();
            // Slides the moving character from where it is now to the target character position.
            charaSequence.Append(partsRect.chara.DOMove(endRect.chara.position, charaAnimSec).SetEase(Ease.InOutCirc));
            // The extra waitShadowAnimSec delays the shadow. For example, 0.5 + 0.2 starts the
            // shadow 0.7 s after the character begins moving.
            yield return new WaitForSeconds(charaAnimSec + waitShadowAnimSec);
        }

        // スキップ確認
        if (!AdvCharaAppearance.IsSkip())
        {
            // The shadow is snapped onto the character before it slides out, so it appears to come
            // out of the character.
            partsRect.shadow.position = partsRect.chara.position;
            shadowSequence = DOTween.Sequence();
            shadowSequence.Append(partsRect.shadow.DOMove(endRect.shadow.position, shadowAnimSec).SetEase(Ease.InOutCirc));
        }
    }

    /// <summary>
    /// Reverses InAnim. The shadow slides back onto the character, jumps to its start spot, and
    /// then the character slides to its start. In skip mode the tweens are created but killed with
    /// no wait, and SetStartPos places everything at once.
    /// </summary>
    public IEnumerator OutAnim()
    {
        if (!AdvCharaAppearance.IsSkip())
        {
            yield return new WaitForSeconds(animOutSec);
        }

        // 開始
        var startRect = rects[0];

        // 目的
        var endRect = rects[1];

        // パーツ
        var partsRect = rects[2];

        // シーケンスを殺します
        if (shadowSequence != null)
        {
            // Kill(false) stops the tween where it is instead of jumping to its end value.
            shadowSequence.Kill(false);
            shadowSequence = null;
        }

        shadowSequence = DOTween.Sequence();
        shadowSequence.Append(partsRect.shadow.DOMove(partsRect.chara.position, shadowAnimSec).SetEase(Ease.InOutCirc));

        // スキップ確認
        if (!AdvCharaAppearance.IsSkip())
        {
            yield return new WaitForSeconds(shadowAnimSec);
        }

        // The shadow is now hidden behind the character, so it can be moved to its start position
        // without a visible jump.
        partsRect.shadow.position = startRect.shadow.position;

        charaSequence = DOTween.Sequence();
        charaSequence.Append(partsRect.chara.DOMove(startRect.chara.position, charaAnimSec).SetEase(Ease.InOutCirc));

        // スキップ確認
        if (!AdvCharaAppearance.IsSkip())
        {
            yield return new WaitForSeconds(charaAnimSec);
        }

        // シーケンスを殺します
        if (shadowSequence != null)
        {
            // Both tweens are killed here because in skip mode they were never waited on.
            shadowSequence.Kill(false);
            shadowSequence = null;
        }
        if (charaSequence != null)
        {
            charaSequence.Kill(false);
            charaSequence = null;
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
        partsRect.chara.position = startRect.chara.position;
        partsRect.shadow.position = startRect.shadow.position;
    }

    public void SetChara(int charaId)
    {
        // Builds names such as id 7 giving Chara/story_chara_07_1 for the character and ..._07_2
        // for the shadow.
        charaImage.texture = Resources.Load<Texture>(imagePath + string.Format("{0:00}_1", charaId));
        shadowImage.texture = Resources.Load<Texture>(imagePath + string.Format("{0:00}_2", charaId));
    }
}

/// <summary>
/// One character transform and one shadow transform, used as a start, target or moving slot.
/// </summary>
[System.Serializable]
public class AdvCharaAppearanceCharaRect
{
    /// <summary>
    /// キャラクター
    /// </summary>
    public RectTransform chara;
    /// <summary>
    /// 影
    /// </summary>
    public RectTransform shadow;
}
