/*
 * Copies the static L2DSelectAndPlay.ShopSayNumber into intVariable and finishes.
 */
namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Revolve")]
	[Tooltip("ショップモードで発音して欲しい番号をPlayMakerの変数に代入します")]
	public class ShopSelectSet : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmInt intVariable;

		public override void OnEnter()
		{
			intVariable.Value = L2DSelectAndPlay.ShopSayNumber;
			Finish();
		}
	}
}
