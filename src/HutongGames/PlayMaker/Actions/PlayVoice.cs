/*
 * Plays a voice with CueName passed as the sheet path as it stands, not combined with
 * LocalSoundDirectory. soundWait chooses between finishing at once and a coroutine that waits for
 * playback to end before finishing. OnExit stops that coroutine.
 */
using System.Collections;
using Assets;
using UniRx;
using UnityEngine;
namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// バトルボイスを再生
	/// </summary>
	[ActionCategory("Revolve")]
	[Tooltip("バトル用CRIボイスを再生します")]
	public class PlayVoice : FsmStateAction
	{
		/// <summary>
		/// キューシートのパス
		/// </summary>
		[Tooltip("キャラクターのキューシート名")]
		public FsmString CueName;

		/// <summary>
		/// ボイスのタイプ
		/// </summary>
		[Tooltip("バトル用ボイスの種類")]
		public FsmString VoiceType;

		public bool soundWait;
		/// <summary>
		/// Only the waiting branch assigns this handle.
		/// </summary>
		Coroutine routine;

		/// <summary>
		/// OnEnter
		/// </summary>
		public override void OnEnter()
		{
			if (soundWait) {
				routine = StartCoroutine (DoWait ());
			} else {
				CRISoundPlayer.Instance.PlayVoice (VoiceType.Value, CueName.Value);
				Finish ();
			}
		}
		IEnumerator DoWait()
		{
			yield return CRISoundPlayer.Instance.PlayVoiceWaitAsObservable (VoiceType.Value, CueName.Value, 0).StartAsCoroutine ();
			this.Log ("Finished!");
			Finish ();
		}
		public override void OnExit ()
		{
			if (routine != null) {
				StopCoroutine (routine);
			}
		}
	}
}
