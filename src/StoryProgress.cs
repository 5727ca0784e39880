/// <summary>
/// Story progress states, numbered from 1, so the default value 0 matches no member.
/// </summary>
public enum StoryProgress
{
    StartBattle = 1,
    Lose,
    Win,
    ClearStory
}
