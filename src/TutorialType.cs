/// <summary>
/// Tutorial levels of UserCommonModel.Tutorial; from 4 on the first quest is behind the player.
/// </summary>
public enum TutorialType
{
    GachaQuestClear = 4,
}
