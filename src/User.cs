/*
 * Holds the client-side models for user data, each filled from named fields through its DataMember
 * attributes: costumes, stats, missions, currencies, gacha, shop, home screen, banners, stones,
 * login bonuses and multi-battle rank match. Most classes carry only fields. Some add small
 * helpers: state predicates on missions and gacha entries, lookups of the matching master record
 * in the MasterDataRepository singleton, and gacha detail methods that read the player's owned
 * counts from the UserDataRepository singleton. Those lookups need the repositories to be loaded
 * before the helpers are called. UserGachaContentModel also keeps a private cache of the card
 * masters it resolves.
 */
using MessagePack;
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
#pragma warning disable 169, 414

[Serializable]
public class UserCostumeModel
{
    [DataMember(Name = "costume_id")]
    public int CostumeId;
    [DataMember(Name = "status")]
    public int Status;

    public UserCostumeModel()
    {
    }

    /// <summary>
    /// Scans MasterPartnerCostumes in order for the entry whose Id equals CostumeId. Because First
    /// is used, a costume id with no master entry throws InvalidOperationException instead of
    /// returning null.
    /// </summary>
    public MasterCostumeModel GetCostumeMaster()
    {
        return SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterPartnerCostumes.First<MasterCostumeModel>((Func<MasterCostumeModel, bool>) (x => x.Id == this.CostumeId));
    }
}

[Serializable]
public class UserDetailModel
{
    /// <summary>
    /// The interpersonal fields below keep a second set of counters next to the general ones. Both
    /// sets are filled side by side from their own wire names.
    /// </summary>
    [DataMember(Name = "login_days")]
    public int LoginDays;
    [DataMember(Name = "login_continuous_days")]
    public int LoginContinuousDays;
    [DataMember(Name = "total_number_of_battles")]
    public int TotalNumberOfBattles;
    [DataMember(Name = "total_number_of_victories")]
    public int TotalNumberOfVictories;
    [DataMember(Name = "maximum_number_of_contests")]
    public int MaximumNumberOfContests;
    [DataMember(Name = "total_anima_destruction_number")]
    public int TotalAnimaDestructionNumber;
    [DataMember(Name = "interpersonal_total_number_of_battles")]
    public int InterpersonalTotalNumberOfBattles;
    [DataMember(Name = "interpersonal_total_number_of_victories")]
    public int InterpersonalTotalNumberOfVictories;
    [DataMember(Name = "interpersonal_maximum_number_of_contests")]
    public int InterpersonalMaximumNumberOfContests;
    [DataMember(Name = "interpersonal_minimum_number_of_turn")]
    public int InterpersonalMinimumNumberOfTurn;
    [DataMember(Name = "interpersonal_maximum_number_of_damage_in_turn")]
    public int InterpersonalMaximumNumberOfDamageInTurn;

    public UserDetailModel()
    {
    }
}

[Serializable]
public class UserMissionModel
{
    [DataMember(Name = "type")]
    public int Type;
    [DataMember(Name = "is_panel")]
    public bool IsPanel;
    [DataMember(Name = "mission_id")]
    public int MissionId;
    [DataMember(Name = "name")]
    public string Name;
    [DataMember(Name = "img_path")]
    public string ImgPath;
    [DataMember(Name = "content")]
    public string Content;
    [DataMember(Name = "clear_number")]
    public int ClearNumber;
    [DataMember(Name = "exec_number")]
    public int ExecNumber;
    [DataMember(Name = "state")]
    public int State;
    [DataMember(Name = "item_type")]
    public int ItemType;
    [DataMember(Name = "item_id")]
    public int ItemId;
    [DataMember(Name = "num")]
    public int Num;
    [DataMember(Name = "item_img_path")]
    public string ItemImgPath;
    [DataMember(Name = "end_datetime")]
    public string EndDatetime;
    [DataMember(Name = "link")]
    public string Link;
    [DataMember(Name = "content_id")]
    public int ContentId;

    public UserMissionModel()
    {
    }

    /// <summary>
    /// Mission State values as these predicates read them: 0 is not released, 1 is running and new,
    /// 2 is running, 3 is cleared with a reward to receive, and 4 is cleared without one. So State
    /// 3 makes both IsClear and CanReceive true, while State 4 makes only IsClear true.
    /// </summary>
    public bool IsClear()
    {
        return this.State == 3 || this.State == 4;
    }

    public bool IsNotRelease()
    {
        return this.State == 0;
    }

    public bool CanReceive()
    {
        return this.State == 3;
    }

    /// <summary>
    /// State 1 counts as running too, so a new mission gives true from both IsRunning and IsNew.
    /// </summary>
    public bool IsRunning()
    {
        return this.State == 2 || this.State == 1;
    }

    public bool IsNew()
    {
        return this.State == 1;
    }

    /// <summary>
    /// Only item types 2, 4, 6 and 12 give true. Every other value, including 0 or any type added
    /// later, falls to the default and gives false.
    /// </summary>
    public bool IsEnableInfo()
    {
        switch (this.ItemType)
        {
            case 2:
            case 4:
            case 6:
            case 12:
                return true;
            default:
                return false;
        }
    }
}

[Serializable]
public class UserCurrencyModel
{
    [DataMember(Name = "type")]
    public int Type;
    [DataMember(Name = "num")]
    public int Num;

    public UserCurrencyModel()
    {
    }
}

[Serializable]
public class UserTakeoverModel
{
    [DataMember(Name = "takeover_code")]
    public string TakeoverCode;

    public UserTakeoverModel()
    {
    }
}

[Serializable]
public class UserSerialcodeModel
{
    [DataMember(Name = "card_id")]
    public int CardId;
    /// <summary>
    /// New is an integer flag, not a bool, so any check against it must compare numbers.
    /// </summary>
    [DataMember(Name = "new")]
    public int New;

    public UserSerialcodeModel()
    {
    }
}

[Serializable]
public class UserTitleModel
{
    [DataMember(Name = "title_id")]
    public int TitleId;
    [DataMember(Name = "created_at")]
    public int CreatedAt;

    public UserTitleModel()
    {
    }

    /// <summary>
    /// Looks up the title master the same way as GetCostumeMaster, with a linear First over
    /// MasterTitles. An unknown TitleId throws.
    /// </summary>
    public MasterTitleModel GetTitleMaster()
    {
        return SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterTitles.First<MasterTitleModel>((Func<MasterTitleModel, bool>) (x => x.Id == this.TitleId));
    }
}

[Serializable]
public class UserGachaModel
{
    [DataMember(Name = "banner_img_path")]
    public string BannerImgPath;
    [DataMember(Name = "combo_path")]
    public string ComboPath;
    [DataMember(Name = "details")]
    public UserGachaDetailModel[] Details;
    [DataMember(Name = "name")]
    public string Name;
    [DataMember(Name = "pickup_cards")]
    public int[] PickupCards;
    [DataMember(Name = "rotating_banner_img_path")]
    public string[] RotatingBannerImgPath;
    [DataMember(Name = "type")]
    public int Type;
    [DataMember(Name = "product_id")]
    public int ProductId;
    [DataMember(Name = "main_rotating_banner_img_path")]
    public string MainRotatingBannerImgPath;
    [DataMember(Name = "limit_date")]
    public string LimitDate;
    [DataMember(Name = "new")]
    public int New;
    /// <summary>
    /// Reward is a single item model, so it may be null when the response leaves it out.
    /// </summary>
    [DataMember(Name = "reward")]
    public UserItemModel Reward;

    public UserGachaModel()
    {
    }

    /// <summary>
    /// Only the exact value 1 counts as new. Zero, 2 or any other number gives false.
    /// </summary>
    public bool IsNew()
    {
        return this.New == 1;
    }
}

[Serializable]
public class UserGachaDetailModel
{
    [DataMember(Name = "enable")]
    public int Enable;
    [DataMember(Name = "gacha_id")]
    public int GachaId;
    [DataMember(Name = "id")]
    public int Id;
    [DataMember(Name = "is_rare")]
    public int IsRare;
    [DataMember(Name = "item_id")]
    public int ItemId;
    [DataMember(Name = "item_type")]
    public int ItemType;
    [DataMember(Name = "draw_number")]
    public int DrawNumber;
    [DataMember(Name = "exec_draw_number")]
    public int ExecDrawNumber;
    [DataMember(Name = "max_draw_number")]
    public int MaxDrawNumber;
    /// <summary>
    /// AddCountNum arrives as a string, unlike the integer counters around it.
    /// </summary>
    [DataMember(Name = "add_count_num")]
    public string AddCountNum;
    [DataMember(Name = "num")]
    public int Num;

    public UserGachaDetailModel()
    {
    }

    /// <summary>
    /// ItemType 1 means an item: the count comes from the user's items matched by ItemId. Any other
    /// ItemType is treated as a currency type and matched against currencies by Type. For example,
    /// ItemType 10 reads the currency entry whose Type is 10. A missing entry gives 0, so an
    /// unowned item or currency never throws here.
    /// </summary>
    public int GetUserItemNum()
    {
        if (this.ItemType == 1)
        {
            UserItemModel userItemModel = SingletonMonoBehaviour<UserDataRepository>.Instance.items.FirstOrDefault<UserItemModel>((Func<UserItemModel, bool>) (x => x.ItemId == this.ItemId));
            return userItemModel == null ? 0 : userItemModel.Num;
        }
        UserCurrencyModel userCurrencyModel = SingletonMonoBehaviour<UserDataRepository>.Instance.currencies.FirstOrDefault<UserCurrencyModel>((Func<UserCurrencyModel, bool>) (x => x.Type == this.ItemType));
        return userCurrencyModel == null ? 0 : userCurrencyModel.Num;
    }

    /// <summary>
    /// Gacha 101 is a special case: only ItemType 10 gives true, so ItemType 11 or 21 there gives
    /// false. For any other gacha, types 10, 11 and 21 give true and all others false. For example,
    /// GachaId 5 with ItemType 11 gives true, and GachaId 101 with ItemType 11 gives false.
    /// </summary>
    public bool UseCurrencyItem()
    {
        if (this.GachaId == 101)
            return this.ItemType == 10;
        if (this.ItemType != 10 && this.ItemType != 11)
            return this.ItemType == 21;
        return true;
    }

    /// <summary>
    /// When UseCurrencyItem is true, MaxDrawNumber is returned without a cap. Otherwise the result
    /// is capped by ExecDrawNumber. For example, MaxDrawNumber 10 with ExecDrawNumber 3 returns 3
    /// for a non-currency entry and 10 for a currency entry.
    /// </summary>
    public int GetMaxExecDrawNumber()
    {
        if (this.UseCurrencyItem())
            return this.MaxDrawNumber;
        return Mathf.Min(this.MaxDrawNumber, this.ExecDrawNumber);
    }
}

[Serializable]
public class UserGachaResultModel
{
    [DataMember(Name = "card_id")]
    public int CardId;
    [DataMember(Name = "new")]
    public int New;

    public UserGachaResultModel()
    {
    }

    /// <summary>
    /// Matches on CardId rather than Id. First throws if the drawn card has no master record.
    /// </summary>
    public MasterCardModel GetCardMaster()
    {
        return SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterCards.First<MasterCardModel>((Func<MasterCardModel, bool>) (x => x.CardId == this.CardId));
    }
}

[Serializable]
public class UserGachaRateModel
{
    /// <summary>
    /// The wire keys are the bare numbers "1" to "4", one rate string for each rarity slot.
    /// </summary>
    [DataMember(Name = "1")]
    public string Rare1;
    [DataMember(Name = "2")]
    public string Rare2;
    [DataMember(Name = "3")]
    public string Rare3;
    [DataMember(Name = "4")]
    public string Rare4;
    [DataMember(Name = "is_rare")]
    public int IsRare;

    public UserGachaRateModel()
    {
    }
}

[Serializable]
public class UserGachaContentModel
{
    [DataMember(Name = "cards")]
    public int[] Cards;
    [DataMember(Name = "rate")]
    public UserGachaRateModel[] Rate;
    /// <summary>
    /// IgnoreDataMember keeps the resolved card cache out of the serialized form, so a freshly read
    /// instance always starts with a null cache.
    /// </summary>
    [IgnoreDataMember]
    private MasterCardModel[] _cardModelsCache;

    public UserGachaContentModel()
    {
    }

    /// <summary>
    /// The first call builds a dictionary with one master lookup per distinct card id. It then maps
    /// Cards through that dictionary in order, keeping duplicates and positions. For example, Cards
    /// [5, 7, 5] costs two lookups and yields three entries, where the first and third are the same
    /// object. Later calls return the stored array even if Cards has been replaced. An empty Cards
    /// gives an empty, non-null array, which is cached as well.
    /// </summary>
    public MasterCardModel[] GetCardMasters()
    {
        if (this._cardModelsCache == null)
        {
            Dictionary<int, MasterCardModel> cache = new Dictionary<int, MasterCardModel>();
            foreach (int key in this.Cards)
            {
                // The ContainsKey check stops Add from throwing on a repeated id and avoids
                // scanning MasterCards again for it. An id with no master card makes First throw,
                // and then no cache is stored.
                if (!cache.ContainsKey(key))
                    cache.Add(key, SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterCards.First<MasterCardModel>((Func<MasterCardModel, bool>) (x => x.CardId == key)));
            }
            // Every id in Cards was added to the dictionary in the loop above, so this indexer
            // cannot miss.
            this._cardModelsCache = ((IEnumerable<int>) this.Cards).Select<int, MasterCardModel>((Func<int, MasterCardModel>) (x => cache[x])).ToArray<MasterCardModel>();
        }
        return this._cardModelsCache;
    }
}

[Serializable]
public class UserShopModel
{
    [DataMember(Name = "id")]
    public int Id;
    [DataMember(Name = "name")]
    public string Name;
    [DataMember(Name = "description")]
    public string Description;
    /// <summary>
    /// IsPossible is kept as an integer flag, the same way as the other flags in these models.
    /// </summary>
    [DataMember(Name = "is_possible")]
    public int IsPossible;
    [DataMember(Name = "price")]
    public int Price;
    [DataMember(Name = "stone_rest_day")]
    public int StoneRestDay;
    [DataMember(Name = "stone_items")]
    public UserItemModel[] StoneItems;

    public UserShopModel()
    {
    }
}

[Serializable]
public class UserBattleStartModel
{
    [DataMember(Name = "token")]
    public int Token;

    public UserBattleStartModel()
    {
    }
}

[Serializable]
public class UserStoryProgressModel
{
    [DataMember(Name = "battle_id")]
    public string BattleId;

    public UserStoryProgressModel()
    {
    }
}

[Serializable]
public class UserBannerModel
{
    [DataMember(Name = "id")]
    public int Id;
    /// <summary>
    /// The field ImgPath binds to "image_path" here, while UserMissionModel binds a field of the
    /// same name to "img_path".
    /// </summary>
    [DataMember(Name = "image_path")]
    public string ImgPath;
    [DataMember(Name = "link")]
    public string Link;
    [DataMember(Name = "content_id")]
    public int ContentId;
    [DataMember(Name = "priority")]
    public int Priority;
    [DataMember(Name = "start_datetime")]
    public string StartDateTime;
    [DataMember(Name = "end_datetime")]
    public string EndDateTime;

    public UserBannerModel()
    {
    }
}

[Serializable]
public class UserHomeEventModel
{
    [DataMember(Name = "event_id")]
    public int EventId;
    [DataMember(Name = "event_type")]
    public int EventType;
    [DataMember(Name = "start_adv")]
    public string StartAdv;
    [DataMember(Name = "badge_image_path")]
    public string BadgeImagePath;

    public UserHomeEventModel()
    {
    }
}

[Serializable]
public class UserHomeModel
{
    [DataMember(Name = "unopen_presents")]
    public int UnopenPresents;
    [DataMember(Name = "friend_call")]
    public int FriendCall;
    /// <summary>
    /// These id arrays may be null when the response leaves them out. Callers should check before
    /// reading Length.
    /// </summary>
    [DataMember(Name = "solo_new_stories")]
    public int[] SoloNewStories;
    [DataMember(Name = "partner_new_stories")]
    public int[] PartnerNewStories;
    [DataMember(Name = "new_mission")]
    public int[] NewMission;
    [DataMember(Name = "reward_mission")]
    public int[] RewardMission;
    [DataMember(Name = "new_panel_mission")]
    public int[] NewPanelMission;
    [DataMember(Name = "reward_panel_mission")]
    public int[] RewardPanelMission;
    [DataMember(Name = "banner")]
    public UserBannerModel[] Banner;
    [DataMember(Name = "events")]
    public UserHomeEventModel[] Events;
    [DataMember(Name = "lesson_num")]
    public int LessonNum;
    [DataMember(Name = "clear_lesson_num")]
    public int ClearLessonNum;
    [DataMember(Name = "set_gacha")]
    public int SetGacha;

    public UserHomeModel()
    {
    }

    /// <summary>
    /// Compares the totals with plain equality. Both zero counts as all cleared, and a
    /// ClearLessonNum above LessonNum gives false.
    /// </summary>
    public bool IsLessonAllClear()
    {
        return this.LessonNum == this.ClearLessonNum;
    }
}

[Serializable]
public class UserBannerSplashModel
{
    [DataMember(Name = "id")]
    public int Id;
    [DataMember(Name = "image_path")]
    public string ImagePath;
    [DataMember(Name = "content_id")]
    public int ContentId;
    [DataMember(Name = "link")]
    public string Link;
    [DataMember(Name = "text")]
    public string Text;
    [DataMember(Name = "gacha_id")]
    public int GachaId;
    [DataMember(Name = "start_datetime")]
    public string StartDatetime;
    [DataMember(Name = "end_datetime")]
    public string EndDatetime;

    public UserBannerSplashModel()
    {
    }
}

[Serializable]
public class UserStonePopModel
{
    [DataMember(Name = "items")]
    public StonePopModel[] Items;

    public UserStonePopModel()
    {
    }
}

[Serializable]
public class StonePopModel
{
    [DataMember(Name = "stone_id")]
    public int StoneId;
    [DataMember(Name = "duration")]
    public int Duration;
    [DataMember(Name = "is_active")]
    public int IsActive;
    /// <summary>
    /// Limit is kept as a string and Rest as an integer. Neither is parsed or checked here.
    /// </summary>
    [DataMember(Name = "limit")]
    public string Limit;
    [DataMember(Name = "rest")]
    public int Rest;
    [DataMember(Name = "items")]
    public UserItemModel[] Items;

    public StonePopModel()
    {
    }
}

[Serializable]
public class UserGetStoneModel
{
    [DataMember(Name = "stone_id")]
    public int StoneId;
    [DataMember(Name = "items")]
    public UserItemModel[] Items;
    [DataMember(Name = "limit")]
    public string Limit;
    [DataMember(Name = "rest")]
    public int Rest;

    public UserGetStoneModel()
    {
    }
}

[Serializable]
public class UserLoginBonusModel
{
    [DataMember(Name = "login_bonus_id")]
    public int LoginBonusId;
    [DataMember(Name = "text")]
    public string Text;
    [DataMember(Name = "image_path")]
    public string ImagePath;
    /// <summary>
    /// The fields StartDate and EndDate bind to the "start_datetime" and "end_datetime" keys and
    /// stay unparsed strings.
    /// </summary>
    [DataMember(Name = "start_datetime")]
    public string StartDate;
    [DataMember(Name = "end_datetime")]
    public string EndDate;
    [DataMember(Name = "contents")]
    public LoginBonusModel[] Contents;

    public UserLoginBonusModel()
    {
    }
}

[Serializable]
public class MultiBattleScheduleModel
{
    [DataMember(Name = "event_id")]
    public int EventId;
    [DataMember(Name = "event_type")]
    public int EventType;
    /// <summary>
    /// The field ImagePath binds to the "banner_path" key, not an image key.
    /// </summary>
    [DataMember(Name = "banner_path")]
    public string ImagePath;
    [DataMember(Name = "start_date")]
    public string StartDate;
    [DataMember(Name = "end_date")]
    public string EndDate;

    public MultiBattleScheduleModel()
    {
    }
}

[Serializable]
public class MultiBattleUserDataModel
{
    [DataMember(Name = "win")]
    public int Win;
    [DataMember(Name = "max_winning_streak")]
    public int MaxWinningStreak;

    public MultiBattleUserDataModel()
    {
    }
}

[Serializable]
public class MultiBattleRankMatchRankRewardModel
{
    /// <summary>
    /// Each reward kind comes as its own array, read independently. Any of them may be null if the
    /// key is absent.
    /// </summary>
    [DataMember(Name = "title_reward")]
    public MultiBattleRankMatchTitleRewardModel[] TitleReward;
    [DataMember(Name = "ranking_reward")]
    public MultiBattleRankMatchRankingRewardModel[] RankingReward;
    [DataMember(Name = "hierarchy_list")]
    public MultiBattleRankMatchHierarchyRewardModel[] HierarchyList;

    public MultiBattleRankMatchRankRewardModel()
    {
    }
}

[Serializable]
public class MultiBattleRankMatchStatusModel
{
    [DataMember(Name = "point")]
    public int Point;
    [DataMember(Name = "win")]
    public int Win;
    [DataMember(Name = "winning_streak")]
    public int WinningStreak;
    [DataMember(Name = "max_winning_streak")]
    public int MaxWinningStreak;
    [DataMember(Name = "title")]
    public string Title;
    /// <summary>
    /// Title and Rank are strings, while Ranking and Hierarchy are integers taken as given.
    /// </summary>
    [DataMember(Name = "rank")]
    public string Rank;
    [DataMember(Name = "ranking")]
    public int Ranking;
    [DataMember(Name = "banner")]
    public string Banner;
    [DataMember(Name = "hierarchy")]
    public int Hierarchy;
    /// <summary>
    /// MatchingTBL binds to the "matching" key and holds a plain integer array. Nothing in this
    /// model reads or checks it.
    /// </summary>
    [DataMember(Name = "matching")]
    public int[] MatchingTBL;

    public MultiBattleRankMatchStatusModel()
    {
    }
}
