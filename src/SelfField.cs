/// <summary>
/// Own-side slots numbered 101–107 and 199, so they never collide with TargetField's 2xx values.
/// </summary>
public enum SelfField
{
    UNIT_LEFT = 101,
    UNIT_CENTER = 102,
    UNIT_RIGHT = 103,
    TRIGGER_LEFT = 104,
    TRIGGER_CENTER = 105,
    TRIGGER_RIGHT = 106,
    ENERGY = 107,
    PLAYER = 199,
}
