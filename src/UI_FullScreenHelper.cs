using UnityEngine;
using DG.Tweening;

/// <summary>
/// Hides its object in full screen and brings it back as it was: GetSequence is the part's way in,
/// GetSequenceRewind takes it out again.
/// </summary>
public class UI_FullScreenHelper : UI_FullScreenHelperBase
{
    private bool _wasActive = true;

    public override Sequence GetSequence()
    {
        return DOTween.Sequence().AppendCallback(() => gameObject.SetActive(_wasActive));
    }

    public override Sequence GetSequenceRewind()
    {
        return DOTween.Sequence().AppendCallback(() =>
        {
            _wasActive = gameObject.activeSelf;
            gameObject.SetActive(false);
        });
    }
}
