// Stand-in for the game's server: the multi battle home, rank match status and lottery, room and friend match status, friend calls.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace GameServer
{
    internal static partial class Api
    {
        public const int PeriodEnded = 70010;

        static partial void MapMulti(RouteGroupBuilder api, Store store)
        {
            api.MapGet("/multibattle/home", (HttpContext c) => Session(c, store, p => store.MultiHome(p)));
            api.MapGet("/multibattle/rankmatch/status/{id:int}", (HttpContext c, int id) => Session(c, store, p => store.RankStatus(p, id)));
            api.MapGet("/multibattle/lottely/{id:int}", (HttpContext c, int id) => Session(c, store, p => store.RankLottery(p, id)));
            api.MapGet("/multibattle/rankmatch/point_reward/{id:int}", (HttpContext c, int id) => Session(c, store, p => store.PointRewards(p)));
            api.MapGet("/multibattle/rankmatch/rank_reward/{id:int}", (HttpContext c, int id) => Session(c, store, p => new MultiBattleRankMatchRankRewardResponse { RankReward = store.RankRewards }));
            api.MapGet("/multibattle/homunculus/rate/{id:int}", (HttpContext c, int id) => Session(c, store, p => new EventHomunculusRateResponse { Rate = new EventHomunculusRateModel { Rate = p.HomuRate } }));
            api.MapGet("/multibattle/homunculus/status/{id:int}", (HttpContext c, int id) => Session(c, store, p => store.HomuStatus(p, id)));
            api.MapGet("/multibattle/roommatch/status", (HttpContext c) => Session(c, store, p => new MultiRoomMatchStatusResponse { Status = p.RoomMatch }));
            api.MapGet("/multibattle/friendmatch/status", (HttpContext c) => Session(c, store, p => new MultiFriendMatchStatusResponse { Status = p.FriendMatch }));
            api.MapGet("/multibattle/rankmatch/battle_result/{id:int}/{battle}/{closed?}", (HttpContext c, int id, string battle) => Session(c, store, p => store.RankResult(p, id, battle)));
            api.MapGet("/friends/call/{pid}", (HttpContext c, string pid) => Session(c, store, p => store.Call(p, pid)));
        }
    }
}
