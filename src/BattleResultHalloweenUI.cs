/*
 * Serializable container of the candy result page's scene references and timings.
 * BattleResultHalloweenPage reads and writes these fields directly, and stores in them the two
 * DOTween sequences it creates and kills.
 */
using UnityEngine;
using UniRx;
using UnityEngine.UI;
using DG.Tweening;
using System;

using Assets;

[Serializable]
public class BattleResultHalloweenUI
{
    /// <summary>
    /// The page uses only indices 0 and 1.
    /// </summary>
    public GameObject[] pages;

    public Text HalloweenGetCandy;

    public Text HalloweenCurrentCandy;

    public Text HalloweenCandySliderCount;

    public Text HalloweenCandySliderSlash;

    public Text HalloweenCandySliderMax;

    public Slider HalloweenCandySlider;

    public Image rewardIcon;

    public Text rewardText;

    public Image getIcon;

    public Text HalloweenRanking;

    public Sequence rewardupAnimSeq;
    public Sequence rewardupBgAnimSeq;

    public RectTransform rewardupParts;
    public RectTransform rewardupStart;
    public RectTransform rewardupEnd;

    public RectTransform rewardupBgParts;
    public RectTransform rewardupBgStart;
    public RectTransform rewardupBgEnd;

    /// <summary>
    /// sliderSec is the length of each meter pass. rankupInSec is the length of each slide and
    /// rankupStopIntervalSec the hold between the two slides.
    /// </summary>
    public float sliderSec;
    public float rankupStopIntervalSec;
    public float rankupInSec;

    public Text breakText;
    public UI_SpriteSwitch chocoImage;
}
