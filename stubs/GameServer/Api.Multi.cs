// Stand-in for the game's server: the multi battle home, rank match status and lottery, event and room/friend match status.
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
        }
    }
}
