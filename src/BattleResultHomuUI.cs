/*
 * Serializable group of scene references and timings for the point-reward page; the page fills
 * these texts and the slider and keeps its two DOTween sequences here so they can be killed on
 * hide.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

[System.Serializable]
public class BattleResultHomuUI
{
    public Text HomuGetPt;
    public Text HomuCurrentPt;
    public Text HomuPtSliderCount;
    public Text HomuPtSliderMax;
    public Slider HomuPtSlider;
    public Image rewardIcon;
    public Text rewardText;
    public Sequence rewardupAnimSeq;
    public Sequence rewardupBgAnimSeq;
    public RectTransform rewardupParts;
    public RectTransform rewardupStart;
    public RectTransform rewardupEnd;
    public RectTransform rewardupBgParts;
    public RectTransform rewardupBgStart;
    public RectTransform rewardupBgEnd;
    /// <summary>
    /// Seconds each slider tween takes.
    /// </summary>
    public float sliderSec;
    /// <summary>
    /// Seconds the slide-in parts stay in place before moving back.
    /// </summary>
    public float rankupStopIntervalSec;
    public float rankupInSec;
}
