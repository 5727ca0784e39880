/// <summary>
/// One card of a gacha draw, in the order the effect shows them.
/// </summary>
public struct GachaEffectOrderData
{
    public MasterCardModel cardModel;
}
