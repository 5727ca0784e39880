using System;
using System.Linq;
using System.Runtime.Serialization;

/// <summary>
/// The player's own profile record. Every lookup below reads the shared master data repository.
/// </summary>
[Serializable]
public class UserCommonModel
{
    [DataMember(Name = "player_id")]
    public string PlayerId;
    [DataMember(Name = "name")]
    public string Name;
    [DataMember(Name = "tutorial")]
    public int Tutorial;
    [DataMember(Name = "exp")]
    public int Exp;
    [DataMember(Name = "partner_id")]
    public int PartnerId;
    [DataMember(Name = "costume_id")]
    public int CostumeId;
    [DataMember(Name = "deck_id")]
    public int DeckId;
    [DataMember(Name = "leader_card_id")]
    public int LeaderCardId;
    [DataMember(Name = "max_deck_num")]
    public int MaxDeckNum;
    [DataMember(Name = "before_title_id")]
    public int BeforeTitleId;
    [DataMember(Name = "after_title_id")]
    public int AfterTitleId;

    public MasterUserLevelModel GetUserLevelMaster()
    {
        // Levels are sorted by ascending TotalExp; null when Exp is below every row.
        return SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterUserLevels
            .LastOrDefault(x => x.TotalExp <= Exp);
    }

    public MasterCardModel GetLeaderCardMaster()
    {
        return SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterCards
            .First(x => x.CardId == LeaderCardId);
    }

    public MasterCostumeModel GetCostumeMaster()
    {
        return SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterPartnerCostumes
            .First(x => x.Id == CostumeId);
    }

    /// <summary>
    /// The costume image path with "costume" turned into "partner", as in the ranker rows.
    /// </summary>
    public string GetCostumePath()
    {
        return GetCostumeMaster().ImgPath.ToLower().Replace("costume", "partner");
    }

    /// <summary>
    /// Both title halves joined; an unknown id gives an empty half.
    /// </summary>
    public string GetTitleString()
    {
        var titles = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterTitles;
        var before = titles.FirstOrDefault(x => x.Id == BeforeTitleId);
        var after = titles.FirstOrDefault(x => x.Id == AfterTitleId);
        return (before != null ? before.Title : string.Empty) + (after != null ? after.Title : string.Empty);
    }

    /// <summary>
    /// A value that changes whenever either title half changes.
    /// </summary>
    public (int, int) GetChangeTitleMonitoring()
    {
        return (BeforeTitleId, AfterTitleId);
    }
}
