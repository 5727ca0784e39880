/// <summary>
/// The card list page. Only its display type is here yet; the page itself comes with the cards area.
/// </summary>
public class CardListPage : PagePresenter
{
    public enum DisplayType
    {
        NORMAL,
        CardPowerupList,
        CardList,
        GachaResult,
    }
}
