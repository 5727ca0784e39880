/// <summary>
/// Kind of control a DebugDialog row uses: a button, a toggle or an input field.
/// </summary>
public enum DebugType
{
    Button,
    Toggle,
    InputFiled,
}
