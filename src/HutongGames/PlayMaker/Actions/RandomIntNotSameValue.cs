/*
 * Stores a random int from min to max, with max excluded unless inclusiveMax is set. If the result
 * equals the previous one, it draws once more, so repeats are rarer but still possible.
 */
using UnityEngine;
using System;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Revolve")]
	[Tooltip("前の値とかぶりにくい乱数")]
	public class RandomIntNotSameValue : FsmStateAction
	{
		[RequiredField]
		public FsmInt min;
		[RequiredField]
		public FsmInt max;
		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmInt storeResult;
		[Tooltip("Should the Max value be included in the possible results?")]
		public bool inclusiveMax;

		/// <summary>
		/// Starts below any usual result so that the first draw is kept.
		/// </summary>
		int oldValue = int.MinValue;

		public override void Reset()
		{
			min = 0;
			max = 100;
			storeResult = null;
			inclusiveMax = false;
		}


		public override void OnEnter()
		{
			// With min 0 and max 3, the exclusive range gives 0 to 2; inclusiveMax adds 1 to max
			// and gives 0 to 3.
			storeResult.Value = inclusiveMax ? UnityEngine.Random.Range(min.Value, max.Value+1) : UnityEngine.Random.Range(min.Value, max.Value);
			// For example, the previous 2 drawn again leads to one more draw, which may still be
			// 2.
			if (oldValue == storeResult.Value) {
				//もう一度だけ数字を変えるチャンスをあげる
				storeResult.Value = inclusiveMax ? UnityEngine.Random.Range(min.Value, max.Value+1) : UnityEngine.Random.Range(min.Value, max.Value);
			}
			oldValue = storeResult.Value;

			Finish();
		}


	}
}
