/// <summary>
/// Opposing-side slots numbered 201–207 and 299, mirroring SelfField's layout one hundred higher.
/// </summary>
public enum TargetField
{
    UNIT_LEFT = 201,
    UNIT_CENTER = 202,
    UNIT_RIGHT = 203,
    TRIGGER_LEFT = 204,
    TRIGGER_CENTER = 205,
    TRIGGER_RIGHT = 206,
    ENERGY = 207,
    PLAYER = 299,
}
