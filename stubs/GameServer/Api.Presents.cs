// Stand-in for the game's server: the present box, missions and the special store (box gachas).
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace GameServer
{
    internal static partial class Api
    {
        static partial void MapPresents(RouteGroupBuilder api, Store store)
        {
            api.MapGet("/presentboxes", (HttpContext c) => Session(c, store, p => store.Presents(p)));
            api.MapPost("/presentboxes/all", (HttpContext c) => Session(c, store, p => store.ClaimPresents(p, null)));
            api.MapPost("/presentboxes/{id:int}", (HttpContext c, int id) => Session(c, store, p => store.ClaimPresents(p, id)));
            api.MapGet("/missions", (HttpContext c) => Session(c, store, p => store.Missions(p)));
            api.MapGet("/missions/receive/{id:int}", (HttpContext c, int id) => Session(c, store, p => store.ReceiveMission(p, id)));
            api.MapGet("/boxgacha", (HttpContext c) => Session(c, store, p => store.Boxes(p)));
            api.MapGet("/boxgacha/buy/{id:int}", (HttpContext c, int id) => Session(c, store, p => store.DrawBox(p, id)));
            api.MapGet("/boxgacha/details/{id:int}", (HttpContext c, int id) => Session(c, store, p => store.BoxDetails(p, id)));
            api.MapGet("/boxgacha/reset/{id:int}", (HttpContext c, int id) => Session(c, store, p => store.ResetBox(p, id)));
        }
    }
}
