/*
 * Polls every frame and finishes once the click flag is set, clearing it so that one click
 * releases one waiting action.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Revolve")]
	[Tooltip("uGUIからクリックイベントが来るまで待ちます")]
	public class uGUIClickReciver : FsmStateAction
	{
		public override void OnUpdate()
		{
			if (uGUIClickSender.Instance.isClick) {
				uGUIClickSender.Instance.isClick = false;
				Finish ();
			}
		}

	}
}
