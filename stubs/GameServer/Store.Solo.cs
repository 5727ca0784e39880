// Stand-in for the game's server storage: partner quests, partners owned, lessons (opened one by one as each is cleared) and the emote set.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Battle;

namespace GameServer
{
    public sealed partial class Player
    {
        public UserPartnerModel[] Partners;
        public LessonModel[] Lessons;
        public readonly Dictionary<int, int> PartnerQuestStates = new Dictionary<int, int>();
    }

    public sealed partial class Store
    {
        public const int EmoteDeckSize = 7, EmoteDeckError = 30001;
        private const int LessonLocked = 0, LessonOpen = 1, LessonCleared = 2;

        /// <summary>Partner story tokens, apart from the main story's.</summary>
        public readonly Dictionary<int, int> PartnerTokens = new Dictionary<int, int>();

        public UserPartnerModel[] Partners(Player p) => p.Partners ??= Seed<SoloSeed>("solo.json").Partners;
        public LessonModel[] Lessons(Player p) => p.Lessons ??= Seed<SoloSeed>("solo.json").Lessons;

        /// <summary>Each owned partner's quests: the first open, the rest locked until played.</summary>
        public UserPartnerQuestModel[] PartnerQuests(Player p) => Master.MasterPartnerQuests
            .Where(q => Partners(p).Any(x => x.PartnerId == q.PartnerId && x.Status == 1))
            .GroupBy(q => q.PartnerId)
            .SelectMany(g => g.OrderBy(q => q.Id).Select((q, i) => new UserPartnerQuestModel
            {
                QuestId = q.Id, ImgPath = q.ImgPath,
                State = p.PartnerQuestStates.TryGetValue(q.Id, out var s) ? s : i == 0 ? QuestNew : QuestLocked,
            })).ToArray();

        public QuestStartResponse StartPartnerQuest(Player p, int questId)
        {
            var quest = PartnerQuests(p).FirstOrDefault(q => q.QuestId == questId);
            if (quest == null || quest.State == QuestLocked)
                return Api.Error<QuestStartResponse>(Api.InvalidParameter, "このクエストは開始できません。");
            var token = _random.Next(100000, 1000000);
            PartnerTokens[token] = questId;
            return new QuestStartResponse { Quests = new UserBattleStartModel { Token = token } };
        }

        /// <summary>Makes a battle against the CPU; a lesson's only while the lesson is open.</summary>
        public BattleResponse StartBattle(Player p, BattleType type, int target) =>
            type == BattleType.CPU_JUN_LESSON && (Lessons(p).FirstOrDefault(l => l.LessonId == target)?.Status ?? LessonLocked) == LessonLocked
                ? Api.Error<BattleResponse>(Api.InvalidParameter, "このレッスンはまだ開始できません。")
                : Battle(p, CreateBattle(p, type, target).Id);

        /// <summary>A lesson's result: the first one of an open lesson clears it, grants its rewards and opens the next lesson.</summary>
        public LessonResultResponse LessonResult(Player p, int lessonId)
        {
            var lessons = Lessons(p);
            var i = Array.FindIndex(lessons, l => l.LessonId == lessonId);
            if (i < 0 || lessons[i].Status == LessonLocked)
                return Api.Error<LessonResultResponse>(Api.InvalidParameter, "このレッスンはまだ開始できません。");
            var rewards = LessonRewards(lessonId);
            if (lessons[i].Status == LessonOpen)
            {
                lessons[i].Status = LessonCleared;
                foreach (var reward in rewards) Grant(p, reward);
                if (i + 1 < lessons.Length && lessons[i + 1].Status == LessonLocked) lessons[i + 1].Status = LessonOpen;
            }
            return new LessonResultResponse { Lesson = new LessonResultModel { Items = rewards } };
        }

        /// <summary>The set is seven distinct owned emotes, in slot order; the others go back to the list.</summary>
        public DefaultResponse SetEmoteDeck(Player p, string deck)
        {
            var ids = deck.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(x => int.TryParse(x, out var v) ? v : 0).ToList();
            var owned = Emotes(p);
            if (ids.Count != EmoteDeckSize || ids.Distinct().Count() != ids.Count || ids.Any(id => owned.All(e => e.EmoteId != id)))
                return Api.Error<DefaultResponse>(EmoteDeckError, "エモートが7個ではありません");
            p.Emotes = owned.Select(e => new EmoteModel { EmoteId = e.EmoteId, Slot = ids.IndexOf(e.EmoteId) + 1 }).ToArray();
            return new DefaultResponse();
        }
    }

    /// <summary>What a new player has in the solo menus.</summary>
    public sealed class SoloSeed
    {
        [DataMember(Name = "partners")] public UserPartnerModel[] Partners;
        [DataMember(Name = "lesson")] public LessonModel[] Lessons;
    }
}
