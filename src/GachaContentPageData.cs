/// <summary>
/// The gacha that the gacha content page shows.
/// </summary>
public class GachaContentPageData : ReceivableDataBase
{
    public UserGachaModel gachaModel;
}
