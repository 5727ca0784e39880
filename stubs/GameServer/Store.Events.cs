// Stand-in for the game's server storage: the multi events (homunculus, halloween, christmas and valentine): their lotteries,
// battle results, status, progress, rankings and rewards, seeded from data/events.json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace GameServer
{
    public sealed partial class Player
    {
        /// <summary>The christmas lottery's rate; halloween candy and chocolates broken.</summary>
        public int XmasRate, Candy, Choco;
        /// <summary>Christmas and valentine toys by event: all, today's, and the day they were made on.</summary>
        public readonly Dictionary<int, (int Total, int Today, DateTime Day)> Toys = new Dictionary<int, (int, int, DateTime)>();
        /// <summary>The toys of the day whose sock reward waits (SockReward 1).</summary>
        public int SockToys;
        /// <summary>Progress rewards claimed: "event/step".</summary>
        public readonly HashSet<string> Claimed = new HashSet<string>();
        /// <summary>Each event battle's result, answered again as it was counted.</summary>
        public readonly Dictionary<string, MultiBattleRankMatchResultModel> EventResults = new Dictionary<string, MultiBattleRankMatchResultModel>();
    }

    public sealed partial class Store
    {
        public const int DateChanged = 70020;
        private EventsSeed _events;
        private EventsSeed Events => _events ??= Seed<EventsSeed>("events.json");

        /// <summary>Draws an event enemy at the player's rate (a debug draw always hits); a miss raises the rate, a hit resets it.</summary>
        public EventHomunculusLotteryModel Lottery(Player p, bool santa, bool force)
        {
            ref int rate = ref santa ? ref p.XmasRate : ref p.HomuRate;
            var hit = force || Random.Shared.Next(100) < rate;
            rate = hit ? 0 : Math.Min(100, rate + Events.RateStep);
            return new EventHomunculusLotteryModel { Lottery = hit ? 1 : 0, Homunculus = santa ? null : Events.Homunculus, Santa = santa ? Events.Santa : null };
        }

        private (int Total, int Today, DateTime Day) Toy(Player p, int eventId)
        {
            p.Toys.TryGetValue(eventId, out var t);
            if (t.Day == DateTime.Today) return t;
            // A new day: the last day's toys wait as its sock reward.
            if (t.Today > 0) (p.SockReward, p.SockToys) = (1, t.Today);
            return p.Toys[eventId] = (t.Total, 0, DateTime.Today);
        }

        /// <summary>
        /// Counts an event battle once and answers its result: homunculus points and catches, halloween candy and
        /// chocolates, christmas or valentine toys. A battle of an event whose period has ended answers 70020.
        /// </summary>
        public MultiBattleRankMatchResultResponse EventResult(Player p, int kind, int eventId, string battleId)
        {
            if (!_battles.TryGetValue(battleId, out var b) || b.Owner != p)
                return Api.Error<MultiBattleRankMatchResultResponse>(Api.NotFound, "バトルが見つかりません。");
            if (!Running(p).Any(s => s.EventId == eventId))
                return Api.Error<MultiBattleRankMatchResultResponse>(DateChanged, "日付が変わりました。");
            if (p.EventResults.TryGetValue(battleId, out var r)) return new MultiBattleRankMatchResultResponse { RankMatchResult = r };
            var won = b.Over && b.Winner == p.UserId;
            var s = RankStatus(p, Running(p).First(x => x.EventType == 1).EventId).Status;
            r = WithRank(new MultiBattleRankMatchResultModel
            {
                BeforeMultiData = s, AfterMultiData = s, PointRewardItems = new UserRewardItem[0], Homu_RewardItems = new HomuRewardItem[0],
                BeforeLevel = Level(p), AfterLevel = Level(p), BeforeExp = p.Common.Exp, AfterExp = p.Common.Exp,
            });
            var rewards = Events.PointRewards.Where(x => x.EventID == eventId).OrderBy(x => x.Point).ToArray();
            int before, after;
            if (kind == 5)
            {
                before = p.HomuPoint;
                after = p.HomuPoint += won ? Events.HomuWinPoint : 0;
                p.HomuSelf += won ? 1 : 0;
                // A win within the homunculus's turns, as the battle counts them, is a speed clear.
                r.Homu_IsSpeedClear = won && b.Turn <= Events.Homunculus.TurnOfSpeed ? 1 : 0;
                r.Homu_RewardItems = rewards.Where(x => before < x.Point && x.Point <= after).ToArray();
                (r.Homu_BeforePoint, r.Homu_AfterPoint) = (before, after);
                (r.Homu_BeforePointReward, r.Homu_NowPointReward, r.Homu_NextPointReward) =
                    (Next(rewards.LastOrDefault(x => x.Point <= before)), Next(rewards.LastOrDefault(x => x.Point <= after)), Next(rewards.FirstOrDefault(x => x.Point > after)));
            }
            else if (kind == 6)
            {
                before = p.Candy;
                r.Halloween_GetCandy = won ? Events.CandyWin : -Math.Min(p.Candy, Events.CandyLose);
                after = p.Candy += r.Halloween_GetCandy;
                p.Choco += won ? 3 : 1;
                (r.Halloween_BeforeCandy, r.Halloween_AfterCandy, r.Halloween_NowCandy) = (before, after, after);
                r.Halloween_BeforeCandyReward = Candy(rewards.LastOrDefault(x => x.Point <= before));
                r.Halloween_NowCandyReward = Candy(rewards.LastOrDefault(x => x.Point <= after));
                r.Halloween_NextCandyReward = Candy(rewards.FirstOrDefault(x => x.Point > after));
                r.Halloween_AfterRank = Rank(p, q => q.Candy);
            }
            else
            {
                var t = Toy(p, eventId);
                r.Christmas_GetToy = won ? Events.ToyWin : Events.ToyLose;
                p.Toys[eventId] = (t.Total + r.Christmas_GetToy, t.Today + r.Christmas_GetToy, t.Day);
                r.Christmas_AfterToy = t.Total + r.Christmas_GetToy;
                r.Halloween_AfterRank = Rank(p, q => q.Toys.GetValueOrDefault(eventId).Total);
            }
            foreach (var x in r.Homu_RewardItems) Grant(p, x.ItemType, x.ItemId, x.ItemNum);
            return new MultiBattleRankMatchResultResponse { RankMatchResult = p.EventResults[battleId] = r };
        }

        /// <summary>Counts a room or friend match battle once for the player: a win adds to the wins and the streak, anything else ends it.</summary>
        public DefaultResponse MatchResult(Player p, MultiStatusModel s, string battleId)
        {
            if (!_battles.TryGetValue(battleId, out var b)) return Api.Error<DefaultResponse>(Api.NotFound, "バトルが見つかりません。");
            if (!p.Reported.Add(battleId)) return new DefaultResponse();
            var won = b.Over && b.Winner == p.UserId;
            (s.Win, s.WinningStreak) = (s.Win + (won ? 1 : 0), won ? s.WinningStreak + 1 : 0);
            s.MaxWinningStreak = Math.Max(s.MaxWinningStreak, s.WinningStreak);
            return new DefaultResponse();
        }

        private int Level(Player p) => Master.MasterUserLevels.Last(l => l.TotalExp <= p.Common.Exp).Level;

        private static HomuNextReward Next(HomuRewardItem x) => x == null ? null : new HomuNextReward { EventId = x.EventID, Point = x.Point, ItemType = x.ItemType, ItemId = x.ItemId, Num = x.ItemNum, Text = x.ItemName };

        private static HalloweenRewardItem Candy(HomuRewardItem x) => x == null ? null : new HalloweenRewardItem { EventID = x.EventID, Point = x.Point, ItemType = x.ItemType, ItemId = x.ItemId, ItemNum = x.ItemNum, ItemName = x.ItemName };

        /// <summary>The players with some of this value, most first.</summary>
        private List<Player> Ranked(Func<Player, int> value) => _byUuid.Values.Distinct().Where(q => value(q) > 0).OrderByDescending(value).ToList();

        private int Rank(Player p, Func<Player, int> value) => Ranked(value).IndexOf(p) + 1;

        public EventHalloweenRankingModel Ranking(Player p, Func<Player, int> value, int max) => new EventHalloweenRankingModel
        {
            MyRank = Rank(p, value),
            Rankers = Ranked(value).Take(max).Select((q, i) => new EventHalloweenRankerModel
            {
                PlayerId = q.Common.PlayerId, Ranking = i + 1, Candy = value(q), Name = q.Common.Name, Exp = q.Common.Exp, Rank = q.RankMatch?.Rank ?? "C", Title = q.RankMatch?.Title ?? "ROOKIE",
                LeaderCardId = q.Common.LeaderCardId, PartnerId = q.Common.PartnerId, CostumeId = q.Common.CostumeId, BeforeTitleId = q.Common.BeforeTitleId, AfterTitleId = q.Common.AfterTitleId,
            }).ToArray(),
        };

        public EventChristmasRankingModel ToyRanking(Player p, int eventId, int max)
        {
            var r = Ranking(p, q => q.Toys.GetValueOrDefault(eventId).Total, max);
            return new EventChristmasRankingModel { MyRank = r.MyRank, Rankers = r.Rankers };
        }

        public EventHalloweenStatusModel HalloweenStatus(Player p) => new EventHalloweenStatusModel { Candy = p.Candy, Total = _byUuid.Values.Distinct().Sum(q => q.Candy), Ranking = Rank(p, q => q.Candy), Banner = "" };

        public EventChristmasStatusModel XmasStatus(Player p, int eventId)
        {
            var t = Toy(p, eventId);
            var next = Events.Socks.FirstOrDefault(x => x.Min > t.Today);
            var end = Running(p).FirstOrDefault(s => s.EventId == eventId)?.EndDate;
            return new EventChristmasStatusModel
            {
                Toy = t.Today, Total = t.Total, SockNext = next?.Min ?? 0, SockReward = p.SockReward,
                IsLastDay = end != null && DateTime.Parse(end).Date == DateTime.Today ? 1 : 0,
            };
        }

        /// <summary>The waiting sock's reward, by the toys of its day, granted once.</summary>
        public EventChristmasSockRewardResponse SockReward(Player p, int eventId)
        {
            Toy(p, eventId);
            var sock = Events.Socks.LastOrDefault(x => x.Min <= p.SockToys);
            if (p.SockReward == 0 || sock == null) return Api.Error<EventChristmasSockRewardResponse>(Api.NotFound, "受け取れる報酬はありません。");
            p.SockReward = 0;
            Grant(p, sock.ItemType, sock.ItemId, sock.Num);
            return new EventChristmasSockRewardResponse { Reward = new EventChristmasGetSockRewardModel { ItemType = sock.ItemType, ItemId = sock.ItemId, Num = sock.Num, ItemName = sock.ItemName, ImgPath = "" } };
        }

        /// <summary>
        /// The progress steps of this event against the count: each reached (1) or claimed (2); the first step not
        /// claimed is the current one (now 1).
        /// </summary>
        public T[] Progress<T>(Player p, int eventId, int count) where T : EventHalloweenProgressMasterModel, new()
        {
            var steps = Events.Progress.Where(x => x.EventId == eventId).ToArray();
            var current = Array.FindIndex(steps, x => !p.Claimed.Contains(eventId + "/" + x.BreakNum));
            return steps.Select((x, i) => new T
            {
                BreakNum = x.BreakNum, ImgPath = x.ImgPath, ItemType = x.ItemType, ItemId = x.ItemId, Num = x.Num, Now = i == current ? 1 : 0,
                RewardStatus = p.Claimed.Contains(eventId + "/" + x.BreakNum) ? 2 : count >= x.BreakNum ? 1 : 0,
            }).ToArray();
        }

        /// <summary>Claims the current progress step once it is reached; a step is granted once.</summary>
        public CommonResponse ProgressReward(Player p, int eventId, int count)
        {
            var step = Progress<EventHalloweenProgressMasterModel>(p, eventId, count).FirstOrDefault(x => x.Now == 1);
            if (step == null || step.RewardStatus != 1) return Api.Error<CommonResponse>(Api.NotFound, "受け取れる報酬はありません。");
            p.Claimed.Add(eventId + "/" + step.BreakNum);
            Grant(p, step.ItemType, step.ItemId, step.Num);
            return new CommonResponse { Commons = p.Common, Timestamp = Now };
        }

        public int ToyTotal(Player p, int eventId) => Toy(p, eventId).Total;

        public EventHomunculusRewardModel HomuRewards(int eventId) => new EventHomunculusRewardModel
        {
            TotalReward = Events.TotalRewards,
            PointReward = Events.PointRewards.Where(x => x.EventID == eventId).Select(x => new EventHomunculusPointRewardModel { Point = x.Point, ItemType = x.ItemType, ItemId = x.ItemId, ItemName = x.ItemName, Num = x.ItemNum }).ToArray(),
        };

        public EventHalloweenRewardModel HalloweenRewards(Player p, int eventId) => new EventHalloweenRewardModel
        {
            RankingReward = Events.RankingRewards.Where(x => x.EventId == eventId).ToArray(),
            PointReward = Events.PointRewards.Where(x => x.EventID == eventId).Select(x => new MultiBattleRankMatchPointRewardModel { Point = x.Point, ItemType = x.ItemType, ItemId = x.ItemId, ItemName = x.ItemName, Num = x.ItemNum, IsGet = p.Candy >= x.Point }).ToArray(),
        };

        public EventChristmasRewardModel XmasRewards(int eventId) => new EventChristmasRewardModel
        {
            RankingReward = Events.RankingRewards.Where(x => x.EventId == eventId).ToArray(), PointReward = Events.Socks,
        };
    }

    public sealed class EventsSeed
    {
        [DataMember(Name = "rate_step")] public int RateStep;
        [DataMember(Name = "homunculus")] public EventHomunculusModel Homunculus;
        [DataMember(Name = "santa")] public EventHomunculusModel Santa;
        [DataMember(Name = "homu_win_point")] public int HomuWinPoint;
        [DataMember(Name = "candy_win")] public int CandyWin;
        [DataMember(Name = "candy_lose")] public int CandyLose;
        [DataMember(Name = "toy_win")] public int ToyWin;
        [DataMember(Name = "toy_lose")] public int ToyLose;
        /// <summary>Homunculus point and halloween candy rewards, by event.</summary>
        [DataMember(Name = "point_rewards")] public HomuRewardItem[] PointRewards;
        [DataMember(Name = "total_rewards")] public EventHomunculusTotalRewardModel[] TotalRewards;
        [DataMember(Name = "ranking_rewards")] public MultiBattleRankMatchRankingRewardModel[] RankingRewards;
        /// <summary>The sock's reward by the toys of its day.</summary>
        [DataMember(Name = "socks")] public EventChristmasSockRewardModel[] Socks;
        [DataMember(Name = "progress")] public ProgressSeed[] Progress;
    }

    public sealed class ProgressSeed : EventHalloweenProgressMasterModel
    {
        [DataMember(Name = "event_id")] public int EventId;
    }
}
