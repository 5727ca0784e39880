// Stand-in for the game's server, Home endpoints and the notice feed (reached through GAME_HOST_MAP).
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Utf8Json;

namespace GameServer
{
    internal static partial class Api
    {
        static partial void MapHome(RouteGroupBuilder api, Store store)
        {
            api.MapGet("/home", (HttpContext c) => Session(c, store, p => new HomeResponse { home = store.HomeOf(p), Commons = p.Common }));
            api.MapGet("/home/loginbonus", (HttpContext c) => Session(c, store, p => new HomeLoginBonusResponse { home = store.LoginBonus(p) }));
            api.MapGet("/home/stone_pop", (HttpContext c) => Session(c, store, p => new HomeStonePopResponse { home = new UserStonePopModel { Items = store.StonePop(p) } }));
            api.MapGet("/home/get_stone", (HttpContext c) => Session(c, store, p => new HomeGetStoneResponse { home = store.GetStone(p) }));
            api.MapGet("/banner/splash", (HttpContext c) => Session(c, store, p => new BannerSlpashResponse { Banner = store.Splash(p) }));
            api.MapGet("/emote", (HttpContext c) => Session(c, store, p => new EmoteResponse { Emotes = store.Emotes(p) }));
            api.MapGet("/missions/panel", (HttpContext c) => Session(c, store, p => new MissionResponse { Missions = store.PanelMissions(p) }));
            api.MapGet("/multibattle/xmas/status/{id:int}", (HttpContext c, int id) => Session(c, store, p => new EventChristmasStatusResponse { Status = store.XmasStatus(p, id) }));
        }

        /// <summary>The notice feed: a bare JSON array.</summary>
        public static IResult News(HttpContext c, Store store) =>
            Results.Bytes(JsonSerializer.Serialize(store.News(c.Request.Query["category"], c.Request.Query["columns"] == "id")), "application/json");
    }
}
