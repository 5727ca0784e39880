/// <summary>
/// The four display states a view can be in, as named values.
/// </summary>
public enum DisplayState
{
    Show,
    Showing,
    Hide,
    Hiding,
}
