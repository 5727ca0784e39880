/*
 * Holds the server state of one partner story quest and finds its master row by QuestId, throwing
 * if none exists.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

/// <summary>
/// The player's state of a partner story quest, as UserQuestModel.
/// </summary>
[Serializable]
public class UserPartnerQuestModel
{
    [DataMember(Name = "quest_id")]
    public int QuestId;
    [DataMember(Name = "state")]
    public int State;
    [DataMember(Name = "img_path")]
    public string ImgPath;
    [DataMember(Name = "adv_only")]
    public int AdvOnly;

    public bool IsPlayAdvOnly()
    {
        // Only exactly 1 counts; any other adv_only value reads as false.
        return AdvOnly == 1;
    }

    public MasterPartnerQuestModel GetQuestMaster()
    {
        return SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterPartnerQuests.First(x => x.Id == QuestId);
    }
}
