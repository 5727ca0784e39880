// Stand-in for the game's server: story progress by quest token (battle ids, quest state, exp and rewards once), seeded from data/story_quests.json.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace GameServer
{
    public sealed partial class Player
    {
        /// <summary>The quest of each story battle started, by battle id.</summary>
        public readonly Dictionary<string, int> StoryBattles = new Dictionary<string, int>();
    }

    public sealed partial class Store
    {
        private const int QuestPlayed = 1, QuestCleared = 2;
        private readonly Dictionary<int, string> _tokenBattles = new Dictionary<int, string>();
        private StoryQuestSeed[] _storyQuests;

        private StoryQuestSeed StoryQuest(int questId) => (_storyQuests ??= Seed<StoryQuestSeed[]>("story_quests.json")).FirstOrDefault(q => q.QuestId == questId);

        public ResponseBase StoryProgress(Player p, int token, int step)
        {
            // A partner story's token (Store.Solo) keeps its state apart from the main story's.
            var partner = PartnerTokens.TryGetValue(token, out var questId);
            if (!partner && !_tokens.TryGetValue(token, out questId) || step < 1 || step > 4)
                return Api.Error<StoryBattleResultResponse>(Api.InvalidParameter, "ストーリーの情報が正しくありません。");
            var states = partner ? p.PartnerQuestStates : p.QuestStates;
            states.TryGetValue(questId, out var state);
            if (step == 1)
            {
                var battleId = CreateBattle(p, partner ? BattleType.CPU_PARTNER_QUEST : BattleType.CPU_QUEST, questId).Id;
                _tokenBattles[token] = battleId;
                p.StoryBattles[battleId] = questId;
                if (state == QuestNew) states[questId] = QuestPlayed;
                return new StoryProgressResponse { Story = new UserStoryProgressModel { BattleId = battleId } };
            }
            var before = p.Common.Exp;
            var result = new UserBattleResultModel { ClearReward = new UserRewardItem[0], LevelUpReward = new UserRewardItem[0] };
            if (step != 2 && state != QuestCleared)
            {
                states[questId] = QuestCleared;
                var next = (partner ? PartnerQuests(p).Select(q => (q.QuestId, q.State)) : MainQuests(p).Select(q => (q.QuestId, q.State))).FirstOrDefault(q => q.QuestId > questId);
                if (next.State == QuestLocked) states[next.QuestId] = QuestNew;
                var seed = partner ? null : StoryQuest(questId);
                p.Common.Exp += seed?.Exp ?? 0;
                result.ClearReward = seed?.Reward != null ? new[] { seed.Reward } : new UserRewardItem[0];
                result.LevelUpReward = Master.MasterUserLevels.Where(l => l.TotalExp > before && l.TotalExp <= p.Common.Exp && l.ItemType != 0)
                    .Select(l => new UserRewardItem { ItemType = l.ItemType, ItemId = l.ItemId, ItemName = l.ItemName, ItemNum = l.Num }).ToArray();
                foreach (var reward in result.ClearReward.Concat(result.LevelUpReward)) Grant(p, reward);
            }
            result.BeforeExp = before;
            result.AfterExp = p.Common.Exp;
            result.BeforeLevel = Level(before);
            result.AfterLevel = Level(p.Common.Exp);
            _tokenBattles.TryGetValue(token, out var id);
            return new StoryBattleResultResponse { BattleResult = new UserStoryBattleResultModel { BattleId = id, Result = result } };
        }

        private int Level(int exp) => Master.MasterUserLevels.LastOrDefault(l => l.TotalExp <= exp)?.Level ?? 1;

        /// <summary>A reward adds to the player's currency of its item type.</summary>
        private static void Grant(Player p, UserRewardItem reward)
        {
            var currency = p.Currencies.FirstOrDefault(x => x.Type == reward.ItemType);
            if (currency == null) p.Currencies = p.Currencies.Append(currency = new UserCurrencyModel { Type = reward.ItemType }).ToArray();
            currency.Num += reward.ItemNum;
        }
    }

    /// <summary>What the server knows of a main quest beyond the master: whether it has no battle, its exp and clear reward.</summary>
    public sealed class StoryQuestSeed
    {
        [DataMember(Name = "quest_id")] public int QuestId;
        [DataMember(Name = "adv_only")] public int AdvOnly;
        [DataMember(Name = "exp")] public int Exp;
        [DataMember(Name = "reward")] public UserRewardItem Reward;
    }
}
