/// <summary>
/// Fixed values shared by several screens.
/// </summary>
public static class ConstValue
{
    // UserDataRepository.isEventPageType values of the town events.
    public const int Event_Town_Jun = 1;
    public const int Event_Town_Sally = 2;
    public const int Event_Town_Dr = 3;
    public const int Event_Town_Boss = 4;
}
