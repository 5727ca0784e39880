/*
 * Carries one ranking entry's player data and resolves its ids against the MasterDataRepository
 * singleton to get the level, leader card, title text, partner, costume and a partner image path.
 * Each getter runs a fresh linear search over the master lists, so the master data must be loaded
 * first. Lookups built on First throw when no entry matches, while the level lookup returns null
 * and the title lookups return an empty string instead.
 */
using System.Linq;
using System.Runtime.Serialization;

[System.Serializable]
public class EventHalloweenRankerModel
{
    [DataMember(Name = "player_id")]
    public string PlayerId;
    [DataMember(Name = "ranking")]
    public int Ranking;
    [DataMember(Name = "candy")]
    public int Candy;
    [DataMember(Name = "name")]
    public string Name;
    [DataMember(Name = "exp")]
    public int Exp;
    [DataMember(Name = "rank")]
    public string Rank;
    [DataMember(Name = "title")]
    public string Title;
    [DataMember(Name = "deck_id")]
    public int DeckId;
    [DataMember(Name = "leader_card_id")]
    public int LeaderCardId;
    [DataMember(Name = "partner_id")]
    public int PartnerId;
    [DataMember(Name = "costume_id")]
    public int CostumeId;
    [DataMember(Name = "before_title_id")]
    public int BeforeTitleId;
    [DataMember(Name = "after_title_id")]
    public int AfterTitleId;

    /// <summary>
    /// ユーザーレベルのマスタデータを取得する
    /// </summary>
    /// <returns>ユーザーレベルのマスタデータ</returns>
    public MasterUserLevelModel GetUserLevelMaster()
    {
        // Picks the last entry, in list order, whose TotalExp does not exceed Exp. E.g. with
        // TotalExp 0, 100 and 250 and Exp 180, it returns the 100 entry; it returns null when no
        // entry qualifies.
        return SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterUserLevels
            .LastOrDefault(x => x.TotalExp <= Exp);
    }
    /// <summary>
    /// リーダーカードのマスターデータを取得する
    /// </summary>
    /// <returns>リーダーカードのマスターデータ</returns>
    public MasterCardModel GetLeaderCardMaster()
    {
        // First throws InvalidOperationException when LeaderCardId is not in MasterCards.
        return SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterCards
            .First(x => x.CardId == LeaderCardId);
    }
    /// <summary>
    /// 前半の称号文字列を取得する
    /// </summary>
    /// <returns>称号文字列</returns>
    public string GetBeforeTitleString()
    {
        var title = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterTitles.FirstOrDefault(x => x.Id == BeforeTitleId);
        // An unknown title id yields an empty string, so GetTitleString can still concatenate both
        // halves.
        return title != null ? title.Title : string.Empty;
    }
    /// <summary>
    /// 後半の称号文字列を取得する
    /// </summary>
    /// <returns>称号文字列</returns>
    public string GetAfterTitleString()
    {
        var title = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterTitles.FirstOrDefault(x => x.Id == AfterTitleId);
        return title != null ? title.Title : string.Empty;
    }
    /// <summary>
    /// 称号文字列を取得する
    /// </summary>
    /// <returns>称号文字列</returns>
    public string GetTitleString()
    {
        // Joins the two halves with no separator. If BeforeTitleId is unknown, only the after half
        // is returned.
        return GetBeforeTitleString() + GetAfterTitleString();
    }
    /// <summary>
    /// パートナーのマスターデータを取得する
    /// </summary>
    /// <returns>パートナーのマスターデータ</returns>
    public MasterPartnerModel GetPartnerMaster()
    {
        // Like the leader card lookup, this throws when PartnerId has no matching master entry.
        return SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterPartners
            .First(x => x.Id == PartnerId);
    }
    /// <summary>
    /// コスチュームのマスターデータを取得する
    /// </summary>
    /// <returns>コスチュームのマスターデータ</returns>
    public MasterCostumeModel GetCostumeMaster()
    {
        return SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterPartnerCostumes
            .First(x => x.Id == CostumeId);
    }
    /// <summary>
    /// コスチュームの画像パスを取得する
    /// </summary>
    /// <returns>コスチュームの画像パス</returns>
    public string GetCostumePath()
    {
        // ToLower runs before Replace, so any casing of the word is matched. E.g.
        // "Img/Costume_01.png" becomes "img/costume_01.png" and then "img/partner_01.png".
        var url = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterPartnerCostumes
            .First(x => x.Id == CostumeId).ImgPath.ToLower();
        // Replace changes every occurrence, not only the first, and the returned path stays fully
        // lowercased.
        return url.Replace("costume", "partner");
    }
}
