/*
 * 決闘結果:ランクマッチの画面
 */

using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Battle Result: Rankmatch screen UI part
/// </summary>
[Serializable]
public class BattleResultRankmatchUI
{
	//ランクマッチポイント報酬アイテム
	public Image rewardIcon;
	public Text rewardName;
	public Text rewardAlreadyGet;

	//ランクマッチポイント
	public Text rankmatchPt;
	public Text rankmatchCurrentPt;
	//ランクマッチのスライダー
	public Text rankmatchPtSliderCount;
	public Text rankmatchPtSliderMax;
	public Slider rankmatchPtSlider;

	//次のランクまでのポイント
	public Text rankupPtSliderCount;
	public Text rankupPtSliderMax;
	//次のランクまでのスライダー
	public Slider rankupPtSlider;
	//点数のスラッシュ
	public Text rankupPtSliderSlash;

	//神位ランク時のポイント
	public Text godRankPtCount;

	/// <summary>
	/// Length of each bar tween in seconds, which is also how long each animation step waits.
	/// </summary>
	public float sliderSec;

	//ランク表示
	public Image rankIcon;
	//「ランクアップ」「ランク圏外」のいずれかのテキスト
	public Text rankupText;
	//神位の時のみ、X位を表示
	public Text godRankText;
	//神位の位の表示
	public RankNumberItem godRankNum;

	public Image getIcon;
	public ParticleSystem getEffect;
	public float getSec;
}
