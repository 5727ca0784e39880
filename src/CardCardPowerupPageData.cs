/// <summary>
/// The base card that the power-up page starts with.
/// </summary>
public class CardCardPowerupPageData : ReceivableDataBase
{
    public EvolutionsCardModel eCardModel;
}
