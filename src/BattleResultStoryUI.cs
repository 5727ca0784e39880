/*
 * Serializable set of references for the story result page: quest and reward texts, level and
 * experience slider, panels with their slide anchors, and the slide-in and slider durations.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

[System.Serializable]
public class BattleResultStoryUI
{
	public Text questName;

	public Image rewardIcon;
	public Text rewardName;
	public Text rewardComments;
	public Text rewardAlready;

	public Text level;
	public Text levelExpSliderCount;
	public Text levelExpSliderMax;
	public Slider expSlider;

	public RectTransform resultTopParts;
	public RectTransform resultTopBgParts;
	public RectTransform resultTopStart;
	public RectTransform resultTopBgStart;
	public RectTransform resultTopEnd;
	public RectTransform resultTopBgEnd;

	public float resultTopInSec;
	public float sliderSec;
}
