/// <summary>
/// Tutorial levels sent to "commons" by the tutorial window; Unity is the finished tutorial
/// (HomeScene's TUTORIAL_COMPLETED).
/// </summary>
public enum Tutorial
{
    Unity = 10,
}
