/*
 * Base for full-screen helpers whose subclasses supply DOTween sequences for playing forward and
 * rewinding; the defaults are empty sequences.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;

public abstract class UI_FullScreenHelperBase : MonoBehaviour
{
    protected const float DURATION_VALUE = 0.5f;

    private void Start()
    {

    }

    public virtual Sequence GetSequence()
    {
        return DOTween.Sequence();
    }

    public virtual Sequence GetSequenceRewind()
    {
        return DOTween.Sequence();
    }
}
