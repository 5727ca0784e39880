/*
 * Serializable group of references and settings for a battle result screen: texts, sprite
 * switches, a background image, anchor transforms and sequence slots for two slide-in parts, and
 * timing values. It holds no logic; whatever uses it reads and writes these fields directly.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

[Serializable]
public class BattleResultChristmasUI
{
    public Text ChristmasGetToy;

    public Text ChristmasRanking;

    public Text caution;

    public UI_SpriteSwitch titleBG;

    public Sequence rewardupAnimSeq;
    public Sequence rewardupBgAnimSeq;

    public RectTransform rewardupParts;
    public RectTransform rewardupStart;
    public RectTransform rewardupEnd;

    public RectTransform rewardupBgParts;
    public RectTransform rewardupBgStart;
    public RectTransform rewardupBgEnd;

    public float rankupStopIntervalSec;
    public float rankupInSec;

    [Header("Xmas")]
    public Image BG;

    [Header("Valentaine")]
    public UI_SpriteSwitch frame;
    public UI_SpriteSwitch item;
    public Image line;
}
