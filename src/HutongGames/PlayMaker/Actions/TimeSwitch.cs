/*
 * Turns the current time of day into an index by counting HHMM thresholds.
 */
using System;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// IntSwitchに準拠して時刻、30分刻みの間隔が連続しているときは2つ配列の値を出してください
	/// </summary>
	[ActionCategory("Revolve")]
	[Tooltip("時刻ごとに数値を返します")]
	public class TimeSwitch : FsmStateAction
	{
		[RequiredField]
		[Tooltip("時:分をHHMMと4桁で入力してください")]
		public FsmInt[] TimeField;
		[RequiredField]
		[Tooltip("Element n と比較た結果をIntSwitchで分岐できます")]
		public FsmInt Result;

		public override void OnEnter()
		{
			DateTime d = DateTime.Now;//今日の日付を得る
			// For example, 14:35 becomes 1435.
			int day = d.Hour * 100 + d.Minute;
			int index=0;
			// Stops at the first threshold later than now: with {600,1200,1800} at 1435 the result
			// is 2, and after 1800 it is 3. The thresholds must be in ascending order.
			for (; index < TimeField.Length; index++) {
				if (TimeField [index].Value > day)
					break;
			}
			Result.Value = index;
			Finish ();
		}
	}
}
