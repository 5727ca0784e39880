/// <summary>
/// Status values shared by the models (a lesson's Status 2 is cleared).
/// </summary>
public static class GameConst
{
    public const int STATUS_ID_2 = 2;
}
