/// <summary>
/// The answer a dialog was closed with.
/// </summary>
public enum DecisionType
{
    Yes,
    No,
    Cancel,
}
