/// <summary>
/// Serializable UserItemModel subtype that adds no members, so it carries only the inherited
/// fields.
/// </summary>
[System.Serializable]
public class BoxGachaBuyModel : UserItemModel
{
}
