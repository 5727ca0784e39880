/*
 * Holds all master tables from a single download, one array per table, each mapped from the
 * snake_case JSON key in its DataMember. Pages read it through
 * MasterDataRepository.Instance.master, for example the chapters in SoloMainStoryPage and the user
 * levels in LevelRewardPage.
 */
using System;
using System.Runtime.Serialization;

/// <summary>
/// Every master table, as served in one master data file.
/// </summary>
[Serializable]
public class MasterDataModel
{
    [DataMember(Name = "master_cards")]
    public MasterCardModel[] MasterCards;
    [DataMember(Name = "master_card_sleeves")]
    public MasterCardSleeveModel[] MasterCardSleeves;
    /// <summary>
    /// SoloMainStoryPage lists these in Id order.
    /// </summary>
    [DataMember(Name = "master_chapters")]
    public MasterChapterModel[] MasterChapters;
    [DataMember(Name = "master_emotes")]
    public MasterEmoteModel[] MasterEmotes;
    [DataMember(Name = "master_partners")]
    public MasterPartnerModel[] MasterPartners;
    /// <summary>
    /// The key master_partner_costumes fills this field, though the row type is named
    /// MasterCostumeModel.
    /// </summary>
    [DataMember(Name = "master_partner_costumes")]
    public MasterCostumeModel[] MasterPartnerCostumes;
    [DataMember(Name = "master_partner_quests")]
    public MasterPartnerQuestModel[] MasterPartnerQuests;
    [DataMember(Name = "master_quests")]
    public MasterQuestModel[] MasterQuests;
    [DataMember(Name = "master_rank_match_hierarchy_rewards")]
    public MasterRankMatchHierarchyRewardModel[] MasterRankMatchHierarchyRewards;
    [DataMember(Name = "master_rank_match_point_rewards")]
    public MasterRankMatchPointRewardModel[] MasterRankMatchPointRewards;
    [DataMember(Name = "master_rank_match_ranking_rewards")]
    public MasterRankMatchRankingRewardModel[] MasterRankMatchRankingRewards;
    [DataMember(Name = "master_rank_match_ranks")]
    public MasterRankMatchRankModel[] MasterRankMatchRanks;
    [DataMember(Name = "master_skills")]
    public MasterSkillModel[] MasterSkills;
    [DataMember(Name = "master_titles")]
    public MasterTitleModel[] MasterTitles;
    [DataMember(Name = "master_tutorial_texts")]
    public MasterTutorialTextModel[] MasterTutorialTexts;
    /// <summary>
    /// LevelRewardPage skips rows whose Num is 0 or less.
    /// </summary>
    [DataMember(Name = "master_user_levels")]
    public MasterUserLevelModel[] MasterUserLevels;
}
