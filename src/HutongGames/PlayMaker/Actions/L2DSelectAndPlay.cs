/*
 * Plays Live2D animator states and voice cues chosen by one index, the int in Value. That index
 * picks the same-numbered entry from Motion, Face, Lip and LipQue, and each non-empty entry is a
 * comma-separated chain that runs in its own coroutine. Motion and Face tokens cross-fade, Lip
 * tokens play at once, and LipQue tokens play voice cues; a token that parses as a number is a
 * wait in seconds. The action finishes at once if LipQue has no entry for the index, otherwise
 * when the voice chain ends. OnExit stops all four coroutines, and the static fields here are read
 * by ShopModeCheck and ShopSelectSet.
 */
using System.Collections;
using System.IO;
using Assets;
using UniRx;
using UnityEngine;
namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Int型のローカル変数と、アニメ名の配列を受け取り、アニメを再生します
	/// </summary>

	[ActionCategory("Revolve")]
	[Tooltip("Intのローカル変数を受け取ってLive2D用の動作を決定します。値を受け取ると MotionX,FaceX,LipXを再生しようとします")]
	public class L2DSelectAndPlay : FsmStateAction
	{
		/// <summary>
		/// L2Dターゲット名
		/// </summary>
		[Tooltip("L2DTargetをいれてください")]
		[UIHint(UIHint.Variable)]
		[RequiredField]
		[CheckForComponent(typeof(Animator))]
		public FsmOwnerDefault gameObject;
		/// <summary>
		/// 値を受け取る入れ物(ローカル変数)
		/// </summary>
		[Tooltip("値を受け取って動作分岐します")]
		[UIHint(UIHint.Variable)]
		public FsmInt Value;
		/// <summary>
		/// アニメの再生を調整する時間(0.2くらい)
		/// </summary>
		[Tooltip("AnimCrossFadeの時間(0.2くらい)")]
		public FsmFloat transitionDuration;
		/// <summary>
		/// 共通パスを取得するための入れ物
		/// </summary>
		FsmString CueName;
		/// <summary>
		/// モーションアニメの名前の配列です。Int型のローカル変数と索引番号が一致するアニメを実行します
		/// </summary>
		[Tooltip("空で再生しません")]
		public FsmString[] Motion;
		/// <summary>
		/// 目パチなどのアニメの名前の配列です。Int型のローカル変数と索引番号が一致するアニメを実行します
		///	</summary>
		[Tooltip("空で再生しません")]
		public FsmString[] Face;
		/// <summary>
		/// リップシンクアニメの配列です。Int型のローカル変数と索引番号が一致するアニメを実行します
		/// </summary>
		[Tooltip("Lipアニメ")]
		public FsmString[] Lip;
		/// <summary>
		/// モーションアニメとリップシンク音声の配列です。Int型のローカル変数と索引番号が一致するリップシンク音声を実行します
		/// (コマンドを,区切りで入力した場合は順に実行していきます。カンマで区切られた個数、
		/// ()でくくられた時間数値はそれだけwait)
		/// </summary>
		[Tooltip("モーションとアニメがセットとなったLipの番号です。0で再生なし。waitします。")]
		public FsmString[] LipQue;

		/// <summary>
		/// ShopModeCheck reads this to choose which event to send.
		/// </summary>
		public static bool isShopMode;
		/// <summary>
		/// ShopSelectSet copies this into an FSM int variable.
		/// </summary>
		public static int ShopSayNumber;
		/// <summary>
		/// VoiceChainPlay sets this to true after each voice cue finishes.
		/// </summary>
		public static bool sayEnd;

		private string cueNameValue;
		private string cuePath;
		private Animator animator;
		private Coroutine cri_coroutine;
		private Coroutine motion_coroutine;
		private Coroutine face_coroutine;
		private Coroutine lip_coroutine;


		public override void OnEnter()
		{
			// If CUENAME exists but is empty, the default is written into the FSM variable itself;
			// if it is missing, only a new local FsmString holds the default.
			CueName = Fsm.Variables.GetFsmString("CUENAME");
			//CUENAMEが定義されていない時はデフォルト値を代入する
			if (CueName == null || string.IsNullOrEmpty (CueName.Value)) {
				if (CueName == null) {
					CueName = new FsmString ("CUENAME");
				}
				CueName.Value = "LS_Minato";
			}
			int num = Value.Value;
			GameObject go = Fsm.GetOwnerDefaultTarget (gameObject);
			// A negative index or a missing target ends the action without playing anything; an
			// index past the end of an array only skips that array.
			if (go == null || num < 0) {
				Finish ();
				return;
			}

			animator = go.GetComponent<Animator> ();
			// Each array is checked on its own, so with Value 2 and a two-entry Motion array,
			// motion is skipped while Face, Lip and LipQue can still play.
			if (Motion != null && Motion.Length > num && !Motion [num].IsNone && !string.IsNullOrEmpty (Motion [num].Value)) {

				motion_coroutine = StartCoroutine (chainAnime (Motion [num].Value));
				
			} 
			if (Face != null && Face.Length > num && !Face [num].IsNone && !string.IsNullOrEmpty (Face [num].Value)) {

				face_coroutine = StartCoroutine (chainAnime (Face [num].Value));
			}
			if (Lip != null && Lip.Length > num && !Lip [num].IsNone && !string.IsNullOrEmpty (Lip [num].Value)) {

				lip_coroutine = StartCoroutine (chainAnime (Lip [num].Value, true));
			} 
			// Finishing waits on the voice chain only; the Motion, Face and Lip chains are not
			// awaited.
			if (LipQue != null && LipQue.Length > num && !LipQue [num].IsNone && !string.IsNullOrEmpty (LipQue [num].Value)) {

				cueNameValue = LipQue [num].Value;
				cri_coroutine = StartCoroutine (VoiceChainPlay(cueNameValue));
			}
			else {
				// With no voice to wait on, the click flag is cleared before finishing, as the
				// voice path does after each cue.
				uGUIClickSender.Instance.isClick = false;

				Finish ();
			}
		}
		/// <summary>
		/// Runs the LipQue chain token by token: a number waits that many seconds, "cue" plays from
		/// the CUENAME sheet, and "sheet/cue" plays from the named sheet. For example, "a,1.5,S/b"
		/// plays a, waits 1.5 s, then plays b from S, waiting for each cue to end. A token with two
		/// or more slashes logs an error and stops the chain before the final Finish.
		/// </summary>
		IEnumerator VoiceChainPlay(string str)
		{
			string[] token = str.Split (',');
			foreach (string cmd in token) {
				float wait = 0;
				if (!float.TryParse (cmd, out wait)) {
					string[] cuetoken = cmd.Split('/');
					switch (cuetoken.Length) {
					case 1:					
						cuePath = Path.Combine (CRISoundPlayer.LocalSoundDirectory, CueName.Value);
						if (Debug.isDebugBuild) {
							Debug.Log ("音声再生開始 " + cueNameValue);
						}
						yield return CRISoundPlayer.Instance.PlayVoiceWaitAsObservable (cmd, cuePath, 0).StartAsCoroutine();
						if (Debug.isDebugBuild) {
							Debug.Log ("音声再生終了 " + cueNameValue);
						}
						break;
					case 2:
						cuePath = Path.Combine (CRISoundPlayer.LocalSoundDirectory, cuetoken[0]);
						if (Debug.isDebugBuild) {
							Debug.Log ("音声再生開始 " + cmd);
						}
						yield return CRISoundPlayer.Instance.PlayVoiceWaitAsObservable (cuetoken[1], cuePath, 0).StartAsCoroutine();
						if (Debug.isDebugBuild) {
							Debug.Log ("音声再生終了 " + cmd);
						}
						break;
					default:
						Debug.LogError ("コマンド名["+cmd+"]のエラーです。処理を中断しました");
						yield break;
					}
					// Marks the end of a spoken cue and drops any click made while it played.
					sayEnd = true;
					uGUIClickSender.Instance.isClick = false;
				}
				else {
					yield return new WaitForSeconds (wait);
				}
			}
			uGUIClickSender.Instance.isClick = false;
			Finish ();
		}

		/// <summary>
		/// Stopping every chain here keeps animations and voice waits from running on after the
		/// state is left.
		/// </summary>
		public override void OnExit()
		{
			if (cri_coroutine != null) {
				StopCoroutine (cri_coroutine);
			}
			if (motion_coroutine != null) {
				StopCoroutine (motion_coroutine);
			}
			if (face_coroutine != null) {
				StopCoroutine (face_coroutine);
			}
			if (lip_coroutine != null) {
				StopCoroutine (lip_coroutine);
			}
			Finish ();
		}
		/// <summary>
		/// Numeric tokens wait, so a state name that parses as a number cannot be played. For
		/// example, "Idle,0.5,Smile" goes to Idle, waits 0.5 s, then goes to Smile. isPlay switches
		/// each state change from a CrossFade over transitionDuration to an instant Play.
		/// </summary>
		IEnumerator chainAnime(string animstr, bool isPlay =false)
		{
			string[] token = animstr.Split (',');
			foreach (string cmd in token) {
				float wait = 0;
				if (float.TryParse (cmd, out wait)) {
					yield return new WaitForSeconds (wait);
				}else if(isPlay){
					animator.Play (cmd);
				}else {
					animator.CrossFade (cmd, transitionDuration.Value);
				}
			}
		}
	}
}
