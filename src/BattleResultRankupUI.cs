/*
 * Serializable set of scene references and timings for the rank-up page: icon, hint text, god-rank
 * number, background pulse settings, banner parts with their start and end anchors, and the tweens
 * that animate them.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;

[System.Serializable]
public class BattleResultRankupUI
{
	public Image rankIcon;
	public Text rewardupText;
	public RankNumberItem godRankNum;

	public Sequence titleAnimSeq;
	public RectTransform rankupBgRect;
	public float rankupBgAnimScale;
	public float rankupBgAnimSec;

	public Sequence rewardupAnimSeq;
	public Sequence rewardupBgAnimSeq;
	public RectTransform rewardupParts;
	public RectTransform rewardupStart;
	public RectTransform rewardupEnd;
	public RectTransform rewardupBgParts;
	public RectTransform rewardupBgStart;
	public RectTransform rewardupBgEnd;

	public float rankupInSec;
	public float rankupStopIntervalSec;
}
