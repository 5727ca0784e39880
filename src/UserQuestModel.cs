using System;
using System.Linq;
using System.Runtime.Serialization;

/// <summary>
/// The player's state of a main story quest: State 0 new, 2 cleared, 3 locked, 4 hidden.
/// AdvOnly 1 marks a quest that is only a scenario, with no battle.
/// </summary>
[Serializable]
public class UserQuestModel
{
    [DataMember(Name = "quest_id")]
    public int QuestId;
    [DataMember(Name = "state")]
    public int State;
    [DataMember(Name = "img_path")]
    public string ImgPath;
    [DataMember(Name = "adv_only")]
    public int AdvOnly;
    /// <summary>
    /// Filled on the client by SetChapterId.
    /// </summary>
    [IgnoreDataMember]
    public int ChapterId;

    public bool IsPlayAdvOnly()
    {
        return AdvOnly == 1;
    }

    public MasterQuestModel GetQuestMaster()
    {
        return SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterQuests.First(x => x.Id == QuestId);
    }

    /// <summary>
    /// The chapter instance from the master table, so it can be compared by reference.
    /// </summary>
    public MasterChapterModel GetChapterMaster()
    {
        var chapterId = GetQuestMaster().ChapterId;
        return SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterChapters.First(x => x.Id == chapterId);
    }

    public void SetChapterId()
    {
        ChapterId = GetQuestMaster().ChapterId;
    }
}
