/*
 * Sends isTrue or isFalse according to the static L2DSelectAndPlay.isShopMode flag, then finishes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Revolve")]
	[Tooltip("ショップモードで起動したかどうかを見分ける特別なActionです。TrueでShop、Falseで普通です")]
	public class ShopModeCheck : FsmStateAction
	{
		[Tooltip("Event to send if the Bool variable is True.")]
		public FsmEvent isTrue;

		[Tooltip("Event to send if the Bool variable is False.")]
		public FsmEvent isFalse;

		public override void OnEnter()
		{
			Fsm.Event (L2DSelectAndPlay.isShopMode ? isTrue : isFalse);
			Finish ();
		}

	}
}
