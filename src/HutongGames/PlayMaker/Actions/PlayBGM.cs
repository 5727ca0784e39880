/*
 * Hands BGMType and isLoop to CRISoundPlayer and finishes at once, without waiting for the music.
 */
using Assets;
using UnityEngine;
namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// BGMを再生
	/// </summary>
	[ActionCategory("Revolve")]
	[Tooltip("CRI BGMを再生します")]
	public class PlayBGM : FsmStateAction
	{
		/// <summary>
		/// BGMのタイプ
		/// </summary>
		[Tooltip("BGMの種類")]
		public FsmString BGMType;

		[Tooltip("曲をループ再生する")]
		public FsmBool isLoop;

		public override void OnEnter()
		{
			CRISoundPlayer.Instance.PlayBgm (BGMType.Value, isLoop.Value);
			Finish ();
		}


	}
}
