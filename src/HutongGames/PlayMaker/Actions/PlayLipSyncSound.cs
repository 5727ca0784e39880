/*
 * Plays the VoiceType cue from the sheet named by the FSM variable CUENAME, optionally waiting for
 * it to end as PlayCRISound does. A missing or empty CUENAME finishes the action without sound,
 * with no default sheet.
 */
using System.Collections;
using System.IO;
using Assets;
using UniRx;
using UnityEngine;
namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Revolve")]
	[Tooltip("CUENAME変数をキューシート名とし、")]
	public class PlayLipSyncSound : FsmStateAction
	{
		FsmString CueName;
		/// <summary>
		/// Built once on entry so that DoWait plays from the same path.
		/// </summary>
		string cuePath;
		/// <summary>
		/// ボイスのタイプ
		/// キュー名
		/// </summary>
		[RequiredField]
		[Tooltip("キュー名")]
		public FsmString VoiceType;
		[RequiredField]
		public bool soundWait = false;

		Coroutine routine;

		public override void OnEnter()
		{
			CueName = Fsm.Variables.GetFsmString("CUENAME");
			if (CueName == null || string.IsNullOrEmpty (CueName.Value)) {
				Finish ();
				return;
			}

			cuePath = Path.Combine (CRISoundPlayer.LocalSoundDirectory, CueName.Value);

			if (soundWait) {
				routine = StartCoroutine (DoWait ());
			} else {
				routine = null;

				CRISoundPlayer.Instance.PlayVoice (VoiceType.Value, cuePath);

				Finish ();
			}
		}
		IEnumerator DoWait()
		{

			yield return CRISoundPlayer.Instance.PlayVoiceWaitAsObservable (VoiceType.Value, cuePath, 0).StartAsCoroutine ();
			Finish ();
		}

		/// <summary>
		/// The OnExit
		/// </summary>
		public override void OnExit ()
		{
			if (routine != null) {
				StopCoroutine (routine);
				// Finish is only called here when a waiting coroutine was started.
				Finish ();
			}
		}

	}
}
