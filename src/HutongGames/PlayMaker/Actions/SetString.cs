/*
 * Copies stringValue into stringVariable once on entry and then finishes.
 */
namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Revolve")]
	[Tooltip("決まりきった文字列を定義できます。繰り返し使う文字列のタイプミスを防げます")]
	public class SetString : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmString stringVariable;
		public FsmString stringValue;

		public override void Reset()
		{
			stringVariable = null;
			stringValue = null;
		}

		public override void OnEnter()
		{
			DoSetStringValue();

			Finish();
		}


		void DoSetStringValue()
		{
			// After Reset both fields are null, and the variable is then left unchanged.
			if (stringVariable == null)
			{
				return;
			}

			if (stringValue == null)
			{
				return;
			}

			stringVariable.Value = stringValue.Value;
		}
	}
}
