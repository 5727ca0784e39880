/*
 * Plays the VoiceType cue from a sheet path built from CRISoundPlayer.LocalSoundDirectory and
 * CueName. With soundWait false, the action starts the voice and finishes at once. With it true, a
 * coroutine waits for playback to end before finishing. OnExit stops that coroutine if the state
 * is left early.
 */
using System.Collections;
using System.IO;
using Assets;
using UniRx;
using UnityEngine;
namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// CRI Soundを再生
	/// </summary>
	[ActionCategory("Revolve")]
	[Tooltip("CRI Soundを再生します。汎用なのでリップシンクなどにはPlayLipSyncSound等専用を使ってください")]
	public class PlayCRISound : FsmStateAction
	{
		/// <summary>
		/// キューシート名
		/// </summary>
		[Tooltip("キューシート名")]
		[UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmString CueName;

		/// <summary>
		/// ボイスのタイプ
		/// </summary>
		[Tooltip("トラック名")]
		[RequiredField]
		public FsmString VoiceType;

		[RequiredField]
		public bool soundWait = false;
		Coroutine routine;

		public override void OnEnter()
		{
			if (soundWait) {
				routine = StartCoroutine (DoWait ());
			} else {
				// Clearing the handle keeps OnExit from stopping a coroutine left over from an
				// earlier entry.
				routine = null;

				string cuePath = Path.Combine (CRISoundPlayer.LocalSoundDirectory, CueName.Value);
				CRISoundPlayer.Instance.PlayVoice (VoiceType.Value, cuePath);
				
				Finish ();
			}
		}
		IEnumerator DoWait()
		{			
			string cuePath = Path.Combine (CRISoundPlayer.LocalSoundDirectory, CueName.Value);

			yield return CRISoundPlayer.Instance.PlayVoiceWaitAsObservable (VoiceType.Value, cuePath, 0).StartAsCoroutine ();
			Debug.Log ("Finished!");
			Finish ();
		}

		/// <summary>
		/// The OnExit
		/// </summary>
		public override void OnExit ()
		{
			if (routine != null) {
				StopCoroutine (routine);
			}
		}

	}
}
