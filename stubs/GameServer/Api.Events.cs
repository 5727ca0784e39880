// Stand-in for the game's server: the multi events' lotteries, battle results, status, progress, rankings and rewards,
// the room and friend match results.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace GameServer
{
    internal static partial class Api
    {
        static partial void MapEvents(RouteGroupBuilder api, Store store)
        {
            api.MapGet("/multibattle/homunculus/lottery/{id:int}/{debug?}", (HttpContext c, int id, string debug) => Session(c, store, p => new EventHomunculusLotteryResponse { Lottery = store.Lottery(p, false, debug == "1") }));
            api.MapGet("/multibattle/xmas/lottery/{id:int}/{debug?}", (HttpContext c, int id, string debug) => Session(c, store, p => { var l = store.Lottery(p, true, debug == "1"); return new EventChristmasLotteryResponse { Lottery = new EventChristmasLotteryModel { Lottery = l.Lottery, Santa = l.Santa } }; }));
            api.MapGet("/multibattle/xmas/rate/{id:int}", (HttpContext c, int id) => Session(c, store, p => new EventHomunculusRateResponse { Rate = new EventHomunculusRateModel { Rate = p.XmasRate } }));
            foreach (var (kind, name) in new[] { (5, "homunculus"), (6, "halloween"), (7, "xmas") })
                api.MapGet($"/multibattle/{name}/battle_result/{{id:int}}/{{battle}}/{{closed?}}", (HttpContext c, int id, string battle) => Session(c, store, p => store.EventResult(p, kind, id, battle)));
            api.MapGet("/multibattle/roommatch/battle_result/{battle}", (HttpContext c, string battle) => Session(c, store, p => store.MatchResult(p, p.RoomMatch, battle)));
            api.MapGet("/multibattle/friendmatch/battle_result/{battle}", (HttpContext c, string battle) => Session(c, store, p => store.MatchResult(p, p.FriendMatch, battle)));

            api.MapGet("/multibattle/homunculus/reward/{id:int}", (HttpContext c, int id) => Session(c, store, p => new EventHomunculusRewardResponse { Reward = store.HomuRewards(id) }));
            api.MapGet("/multibattle/halloween/reward/{id:int}", (HttpContext c, int id) => Session(c, store, p => new EventHalloweenRewardResponse { Reward = store.HalloweenRewards(p, id) }));
            api.MapGet("/multibattle/xmas/reward/{id:int}", (HttpContext c, int id) => Session(c, store, p => new EventChristmasRewardResponse { Reward = store.XmasRewards(id) }));

            api.MapGet("/multibattle/halloween/status/{id:int}", (HttpContext c, int id) => Session(c, store, p => new EventHalloweenStatusResponse { Status = store.HalloweenStatus(p) }));
            api.MapGet("/multibattle/halloween/progress/{id:int}", (HttpContext c, int id) => Session(c, store, p => new EventHalloweenProgressResponse { Progress = new EventHalloweenProgressModel { Choco = p.Choco, Master = store.Progress<EventHalloweenProgressMasterModel>(p, id, p.Choco) } }));
            api.MapGet("/multibattle/halloween/progress_reward/{id:int}", (HttpContext c, int id) => Session(c, store, p => store.ProgressReward(p, id, p.Choco)));
            api.MapGet("/multibattle/halloween/ranking/{id:int}/{max:int}", (HttpContext c, int id, int max) => Session(c, store, p => new EventHalloweenRankingResponse { Ranking = store.Ranking(p, q => q.Candy, max) }));
            api.MapGet("/multibattle/xmas/progress/{id:int}", (HttpContext c, int id) => Session(c, store, p => new EventChristmasProgressResponse { Progress = new EventChristmasProgressModel { Toy = store.ToyTotal(p, id), Master = store.Progress<EventChristmasProgressMasterModel>(p, id, store.ToyTotal(p, id)) } }));
            api.MapGet("/multibattle/xmas/progress_reward/{id:int}", (HttpContext c, int id) => Session(c, store, p => store.ProgressReward(p, id, store.ToyTotal(p, id))));
            api.MapGet("/multibattle/xmas/ranking/{id:int}/{max:int}", (HttpContext c, int id, int max) => Session(c, store, p => new EventChristmasRankingResponse { Ranking = store.ToyRanking(p, id, max) }));
            api.MapGet("/multibattle/xmas/sock_reward/{id:int}", (HttpContext c, int id) => Session(c, store, p => store.SockReward(p, id)));
        }
    }
}
