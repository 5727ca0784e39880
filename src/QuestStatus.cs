/// <summary>
/// Values of UserQuestModel.State that callers compare with.
/// </summary>
public static class QuestStatus
{
    public const int Complete = 2;
}

public enum QuestState
{
    END = 2,
}
