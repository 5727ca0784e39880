// Stand-in for the game's server storage: each player's multi battle schedule, rank points and lottery, seeded from data/multi.json;
// PvP battles of two players on the battle board.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Battle;

namespace GameServer
{
    public sealed partial class Player
    {
        /// <summary>The player's copy of the seed's schedule (a test may end a period here).</summary>
        public List<MultiBattleScheduleModel> MultiSchedule;
        public MultiBattleRankMatchStatusModel RankMatch;
        /// <summary>What the rank match lottery draws: an AI battle id, or 0 for a human opponent.</summary>
        public int LotteryAiId;
        /// <summary>The homunculus event: those this player caught, its points and its lottery rate.</summary>
        public int HomuSelf, HomuPoint, HomuRate;
        /// <summary>The battles whose result has been counted.</summary>
        public readonly HashSet<string> Reported = new HashSet<string>();
        public MultiStatusModel RoomMatch = new MultiStatusModel(), FriendMatch = new MultiStatusModel();
    }

    public sealed partial class Store
    {
        private MultiSeed _multi;

        private Player Multi(Player p)
        {
            _multi ??= Seed<MultiSeed>("multi.json");
            if (p.MultiSchedule != null) return p;
            p.MultiSchedule = _multi.Schedule.Select(s => new MultiBattleScheduleModel
            {
                EventId = s.EventId, EventType = s.EventType, ImagePath = s.ImagePath, StartDate = s.StartDate, EndDate = s.EndDate,
            }).ToList();
            p.RankMatch = new MultiBattleRankMatchStatusModel { MatchingTBL = new int[0] };
            p.LotteryAiId = _multi.AiId;
            return p;
        }

        /// <summary>The schedule entries whose period holds now.</summary>
        private IEnumerable<MultiBattleScheduleModel> Running(Player p) =>
            Multi(p).MultiSchedule.Where(s => Within(s.StartDate, s.EndDate));

        public MultiBattleHomeResponse MultiHome(Player p) => new MultiBattleHomeResponse
        {
            MultiBattleHome = new MultiBattleHomeModel
            {
                Schedule = Running(p).ToArray(),
                UserData = new MultiBattleUserDataModel { Win = Multi(p).RankMatch.Win, MaxWinningStreak = p.RankMatch.MaxWinningStreak },
            },
        };

        /// <summary>The player's rank match standing, its tier by points; an event outside its period is an error.</summary>
        public MultiBattleRankMatchStatusResponse RankStatus(Player p, int eventId)
        {
            if (!Running(p).Any(s => s.EventId == eventId && s.EventType == 1))
                return Api.Error<MultiBattleRankMatchStatusResponse>(Api.PeriodEnded, "開催期間が終了しました。");
            var s = p.RankMatch;
            var tier = _multi.Tiers.Last(t => t.Point <= s.Point);
            (s.Title, s.Rank, s.Hierarchy, s.Banner) = (tier.Title, tier.Rank, tier.Hierarchy, tier.Banner);
            return new MultiBattleRankMatchStatusResponse { Status = s };
        }

        /// <summary>The point rewards, each got once the player's points reach it.</summary>
        public MultiBattleRankMatchPointRewardResponse PointRewards(Player p) => new MultiBattleRankMatchPointRewardResponse
        {
            PointReward = _multi.PointRewards.Select(r => new MultiBattleRankMatchPointRewardModel
            {
                Point = r.Point, ItemType = r.ItemType, ItemId = r.ItemId, ItemName = r.ItemName, Num = r.Num, IsGet = Multi(p).RankMatch.Point >= r.Point,
            }).ToArray(),
        };

        public MultiBattleRankMatchRankRewardModel RankRewards => (_multi ??= Seed<MultiSeed>("multi.json")).RankReward;

        /// <summary>The homunculus event's standing: the player's catch and points, and the catch of every player.</summary>
        public EventHomunculusStatusResponse HomuStatus(Player p, int eventId) => !Running(p).Any(s => s.EventId == eventId)
            ? Api.Error<EventHomunculusStatusResponse>(Api.PeriodEnded, "開催期間が終了しました。")
            : new EventHomunculusStatusResponse { Status = new EventHomunculusStatusModel { Self = p.HomuSelf, Point = p.HomuPoint, Total = _byUuid.Values.Distinct().Sum(q => q.HomuSelf) } };

        public MultiRankMatchLotteryResponse RankLottery(Player p, int eventId) =>
            !Running(p).Any(s => s.EventId == eventId)
                ? Api.Error<MultiRankMatchLotteryResponse>(Api.PeriodEnded, "開催期間が終了しました。")
                : new MultiRankMatchLotteryResponse { Lottery = new MultiRankMatchLotteryModel { AiId = p.LotteryAiId } };
    }

    public sealed partial class Store
    {
        public const int RankWinPoint = 30;

        /// <summary>
        /// Counts a rank match battle once: a win adds points, a win and the streak; anything else (also a battle left
        /// unfinished when the app closed) ends the streak. A second report answers the standing without counting.
        /// </summary>
        public MultiBattleRankMatchResultResponse RankResult(Player p, int eventId, string battleId)
        {
            if (!_battles.TryGetValue(battleId, out var b) || !b.Plays(p))
                return Api.Error<MultiBattleRankMatchResultResponse>(Api.NotFound, "バトルが見つかりません。");
            var s = RankStatus(p, eventId).Status;
            if (s == null) return Api.Error<MultiBattleRankMatchResultResponse>(Api.PeriodEnded, "開催期間が終了しました。");
            var before = new MultiBattleRankMatchStatusModel
            {
                Point = s.Point, Win = s.Win, WinningStreak = s.WinningStreak, MaxWinningStreak = s.MaxWinningStreak,
                Title = s.Title, Rank = s.Rank, Hierarchy = s.Hierarchy, Banner = s.Banner, MatchingTBL = s.MatchingTBL,
            };
            if (p.Reported.Add(battleId))
            {
                var won = b.Over && b.Winner == p.UserId;
                s.Point += won ? RankWinPoint : 0;
                s.Win += won ? 1 : 0;
                s.WinningStreak = won ? s.WinningStreak + 1 : 0;
                s.MaxWinningStreak = Math.Max(s.MaxWinningStreak, s.WinningStreak);
            }
            // The point rewards the battle's points crossed, granted as it is counted, and the next one to aim for.
            var got = _multi.PointRewards.Where(r => before.Point < r.Point && r.Point <= s.Point).Select(Item).ToArray();
            foreach (var x in got) Grant(p, x.ItemType, x.ItemId, x.ItemNum);
            return new MultiBattleRankMatchResultResponse { RankMatchResult = WithRank(new MultiBattleRankMatchResultModel
            {
                BeforeMultiData = before, AfterMultiData = RankStatus(p, eventId).Status, PointRewardItems = got, NextPointRewardItem = Item(_multi.PointRewards.FirstOrDefault(r => r.Point > s.Point)), MultiStartRewardItems = Campaign(p, battleId, out var rest), MultiStartRewardRest = rest, MultiPlayRewardItems = new UserRewardItem[0],
                BeforeLevel = Level(p), AfterLevel = Level(p), BeforeExp = p.Common.Exp, AfterExp = p.Common.Exp,
            }) };
        }

        private static UserRewardItem Item(MultiBattleRankMatchPointRewardModel r) => r == null ? null : new UserRewardItem { ItemType = r.ItemType, ItemId = r.ItemId, ItemName = r.ItemName, ItemNum = r.Num };

        /// <summary>The result's banner and rank bar, by the player's tier after the battle: its points and the next tier's (its own at the top).</summary>
        private MultiBattleRankMatchResultModel WithRank(MultiBattleRankMatchResultModel r)
        {
            var tier = _multi.Tiers.Last(t => t.Point <= r.AfterMultiData.Point);
            (r.Banner, r.StartRankPoint, r.NextRankPoint) = (tier.Banner, tier.Point, _multi.Tiers.FirstOrDefault(t => t.Point > tier.Point)?.Point ?? tier.Point);
            return r;
        }

        /// <summary>A PvP battle of the player (moving first) against the other player of the match, by player id.</summary>
        public BattleResponse CreatePvp(Player p, BattleType type, string enemyPid) => ByPlayerId(enemyPid) is Player enemy
            ? Battle(p, CreateBattle(p, type, 0, enemy).Id)
            : Api.Error<BattleResponse>(Api.NotFound, "対戦相手が見つかりません。");

        /// <summary>Calls a friend to a friend match; only a player in the friend list can be called.</summary>
        public FriendResponse Call(Player p, string pid) => Friends(p).Any(f => f.PlayerId == pid)
            ? new FriendResponse { Friends = Friends(p) }
            : Api.Error<FriendResponse>(Api.NotFound, "フレンドが見つかりません。");
    }

    public sealed class MultiSeed
    {
        [DataMember(Name = "schedule")] public MultiBattleScheduleModel[] Schedule;
        [DataMember(Name = "tiers")] public RankTier[] Tiers;
        [DataMember(Name = "ai_id")] public int AiId;
        [DataMember(Name = "point_rewards")] public MultiBattleRankMatchPointRewardModel[] PointRewards;
        [DataMember(Name = "rank_reward")] public MultiBattleRankMatchRankRewardModel RankReward;
    }

    public sealed class RankTier
    {
        [DataMember(Name = "banner")] public string Banner;
        [DataMember(Name = "point")] public int Point;
        [DataMember(Name = "title")] public string Title;
        [DataMember(Name = "rank")] public string Rank;
        [DataMember(Name = "hierarchy")] public int Hierarchy;
    }
}
