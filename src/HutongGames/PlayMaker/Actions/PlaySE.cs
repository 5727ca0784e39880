using Assets;
using UnityEngine;
namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// SEを再生
	/// </summary>
	[ActionCategory("Revolve")]
	[Tooltip("CRI BGMを再生します")]
	public class PlaySE : FsmStateAction
	{
		/// <summary>
		/// SEのタイプ
		/// </summary>
		[Tooltip("SE名")]
		public FsmString SEName;

		public override void OnEnter()
		{
			// Plays the effect and finishes in the same frame without waiting.
			CRISoundPlayer.Instance.PlaySe (SEName.Value);
			Finish ();
		}


	}
}
