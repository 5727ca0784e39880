/*
 * Extends a battle result with rank match data: before and after status, point, start and play
 * reward lists, rank points, and separate field groups for the Homunculus, Halloween and Christmas
 * events. IsCampaign checks the start and play reward lists, IsGodRank compares a status title
 * with "GOD", and GetRankVoiceCueName maps a title change to a voice cue through the cueNameList
 * table. The two title helpers dereference BeforeMultiData, AfterMultiData and their Title, so all
 * of these must be set before they are called.
 */
using System.Runtime.Serialization;

[System.Serializable]
public class MultiBattleRankMatchResultModel : UserBattleResultModel
{
    /// <summary>
    /// These before and after snapshots are what IsGodRank and GetRankVoiceCueName read.
    /// </summary>
    [DataMember(Name = "before")]
    public MultiBattleRankMatchStatusModel BeforeMultiData;
    [DataMember(Name = "after")]
    public MultiBattleRankMatchStatusModel AfterMultiData;
    [DataMember(Name = "point_reward")]
    public UserRewardItem[] PointRewardItems;
    [DataMember(Name = "next_point_reward")]
    public UserRewardItem NextPointRewardItem;
    [DataMember(Name = "multi_start_reward")]
    public UserRewardItem[] MultiStartRewardItems;
    /// <summary>
    /// Each rest count sits beside its reward list, but IsCampaign looks only at the lists and
    /// never at these counts.
    /// </summary>
    [DataMember(Name = "multi_start_reward_rest")]
    public int MultiStartRewardRest;
    [DataMember(Name = "multi_play_reward")]
    public UserRewardItem[] MultiPlayRewardItems;        
    [DataMember(Name = "multi_play_reward_rest")]
    public int MultiPlayRewardRest;

    /// <summary>
    /// The god rank values are plain ints, separate from the title text that IsGodRank checks.
    /// </summary>
    [DataMember(Name = "before_god_rank")]
    public int BeforeGodRank;
    [DataMember(Name = "after_god_rank")]
    public int AfterGodRank;
    [DataMember(Name = "banner")]
    public string Banner;
    [DataMember(Name = "prev_rank_point")]
    public int PrevRankPoint;
    [DataMember(Name = "start_rank_point")]
    public int StartRankPoint;
    [DataMember(Name = "next_rank_point")]
    public int NextRankPoint;

    // ハム子
    [DataMember(Name = "before_homu_point")]
    public int Homu_BeforePoint;
    [DataMember(Name = "after_homu_point")]
    public int Homu_AfterPoint;
    [DataMember(Name = "homu_point_reward")]
    public HomuRewardItem[] Homu_RewardItems;
    [DataMember(Name = "before_homu_point_reward")]
    public HomuNextReward Homu_BeforePointReward;
    [DataMember(Name = "now_homu_point_reward")]
    public HomuNextReward Homu_NowPointReward;
    [DataMember(Name = "next_homu_point_reward")]
    public HomuNextReward Homu_NextPointReward;
    /// <summary>
    /// The speed clear flag is stored as an int rather than a bool.
    /// </summary>
    [DataMember(Name = "is_speed_clear")] ///<perfect目標達成判定>
    public int Homu_IsSpeedClear;
    // ハロウィンイベント
    [DataMember(Name = "now_candy")] ///<現在の飴獲得数>
    public int Halloween_NowCandy;
    [DataMember(Name = "before_candy")] ///<戦闘前の飴獲得総数>
    public int Halloween_BeforeCandy;
    [DataMember(Name = "after_candy")] ///<戦闘後の飴獲得総数>
    public int Halloween_AfterCandy;
    [DataMember(Name = "now_candy_reward")] ///<飴獲得報酬>
    public HalloweenRewardItem Halloween_NowCandyReward;
    [DataMember(Name = "before_candy_reward")] ///<戦闘前の飴獲得報酬>
    public HalloweenRewardItem Halloween_BeforeCandyReward;
    [DataMember(Name = "next_candy_reward")] ///<次の飴獲得報酬>
    public HalloweenRewardItem Halloween_NextCandyReward;
    [DataMember(Name = "is_life_bonus")] ///<残りHPボーナスがついたか>
    public int Halloween_IsLifeBonus;
    [DataMember(Name = "after_rank")] ///<順位>
    public int Halloween_AfterRank;
    [DataMember(Name = "prev_rank_candy")] ///<一つ前の順位の飴獲得数>
    public int Halloween_PrevRankCandy;
    [DataMember(Name = "get_candy")] ///<倒した時の飴数>
    public int Halloween_GetCandy;

    // クリスマス用サーバー入力情報
    [DataMember(Name = "after_toy")] ///<戦闘後のおもちゃの総数>
    public int Christmas_AfterToy;
    [DataMember(Name = "get_toy")] ///<倒した時のおもちゃの数>
    public int Christmas_GetToy;

    // 称号名とランクアップボイスのキュー名の対応表。前回と今回の称号が違えば今回の称号のキューを返す。
    string[,] cueNameList = {
                { "ROOKIE","Lank_up1" },
                { "HOPE","Lank_up2" },
                { "ACE","Lank_up3" },
                { "VETERAN","Lank_up4" },
                { "MASTER","Lank_up5" },
                { "GOD","Lank_up6" },
           };
    /// <summary>
    /// Field initializers, including cueNameList, run before this empty body, so every instance
    /// gets its own copy of the table.
    /// </summary>
    public MultiBattleRankMatchResultModel()
    {
    }

    /// <summary>
    /// キャンペーン中かどうか
    /// </summary>
    /// <returns></returns>
    public bool IsCampaign()
    {
        // One non-empty list is enough; e.g. an empty start list with one play reward still
        // returns true.
        if (MultiStartRewardItems != null && MultiStartRewardItems.Length > 0)
        {
            return true;
        }

        if (MultiPlayRewardItems != null && MultiPlayRewardItems.Length > 0)
        {
            return true;
        }

        // Reached only when both lists are null or empty.
        return false;
    }

    /// <summary>
    /// ゴッドランクかどうか
    /// </summary>
    /// <param name="after"></param>
    /// <returns></returns>
    public bool IsGodRank(bool after)
    {
        // The argument picks the snapshot; e.g. IsGodRank(false) is true only when the pre-battle
        // title is exactly "GOD".
        var name = after ? AfterMultiData.Title : BeforeMultiData.Title;
        // string.Equals is ordinal and case-sensitive, so "god" does not match, and a null Title
        // throws.
        return name.Equals("GOD");
    }
    /// <summary>
    /// ランクボイスのキュー名称を貰う
    /// </summary>
    /// <returns></returns>
    public string GetRankVoiceCueName()
    {
        string afterTitle = AfterMultiData.Title;
        string beforeTitle = BeforeMultiData.Title;
        string afterRank = AfterMultiData.Rank;

        // GetLength(0) gives the row count, which is six for this table.
        var dataLength = cueNameList.GetLength(0);

        // Only a changed title searches the table; an unchanged title falls through to the first
        // row's cue.
        if (!afterTitle.Equals(beforeTitle))
        {
            for (int i = 0; i < dataLength; i++)
            {
                // Matching is exact and case-sensitive; e.g. before "HOPE" and after "ACE" returns
                // "Lank_up3".
                if (afterTitle.Equals(cueNameList[i, 0]))
                {
                    return cueNameList[i, 1];
                }
            }
        }
        // An unchanged title and a new title missing from the table both get the first row's cue,
        // "Lank_up1".
        return cueNameList[0, 1];
    }
}
