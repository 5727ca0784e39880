/*
 * Holds one friend entry from the server and derives what the friend list shows: follow flags from
 * the Status code, and level, leader card, partner and title from the master tables.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

/// <summary>
/// One friend row. Status: 0 none, 1 followed by me, 2 following me, 3 both.
/// </summary>
[Serializable]
public class UserFriendModel
{
    [DataMember(Name = "player_id")]
    public string PlayerId;
    [DataMember(Name = "name")]
    public string Name;
    [DataMember(Name = "exp")]
    public int Exp;
    [DataMember(Name = "title")]
    public string Title;
    [DataMember(Name = "rank")]
    public string Rank;
    [DataMember(Name = "status")]
    public int Status;
    [DataMember(Name = "last_login")]
    public string LastLogin;
    [DataMember(Name = "leader_card_id")]
    public int LeaderCardId;
    [DataMember(Name = "partner_id")]
    public int PartnerId;
    [DataMember(Name = "before_title_id")]
    public int BeforeTitleId;
    [DataMember(Name = "after_title_id")]
    public int AfterTitleId;
    /// <summary>
    /// Set on the client while this friend is inviting the player.
    /// </summary>
    [IgnoreDataMember]
    public bool IsCall;

    /// <summary>
    /// Status 3 sets both flags, so one friend can show as followed and as a follower; a code
    /// outside 0 to 3 sets neither.
    /// </summary>
    public bool IsDisplayFollow()
    {
        return Status == 1 || Status == 3;
    }

    public bool IsDisplayFollower()
    {
        return Status == 2 || Status == 3;
    }

    /// <summary>
    /// Takes the last row in list order with TotalExp at most Exp: rows at 0, 100 and 300 with Exp
    /// 150 give the 100 row; there is none if Exp is below every row.
    /// </summary>
    public MasterUserLevelModel GetUserLevelMaster()
    {
        return SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterUserLevels
            .LastOrDefault(x => x.TotalExp <= Exp);
    }

    public MasterCardModel GetLeaderCardMaster()
    {
        // First throws when no row matches, while the title lookup below allows a missing id.
        return SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterCards
            .First(x => x.CardId == LeaderCardId);
    }

    public MasterPartnerModel GetPartnerMaster()
    {
        return SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterPartners
            .First(x => x.Id == PartnerId);
    }

    public string GetTitleString()
    {
        var titles = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterTitles;
        var before = titles.FirstOrDefault(x => x.Id == BeforeTitleId);
        var after = titles.FirstOrDefault(x => x.Id == AfterTitleId);
        // Each missing id gives an empty part, and the two parts join with no separator.
        return (before != null ? before.Title : string.Empty) + (after != null ? after.Title : string.Empty);
    }
}
