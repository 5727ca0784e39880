// Stand-in for the game's server, profile endpoints: details, titles and friends.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace GameServer
{
    internal static partial class Api
    {
        static partial void MapProfile(RouteGroupBuilder api, Store store)
        {
            api.MapGet("/details", (HttpContext c) => Session(c, store, p => store.Details(p)));
            api.MapGet("/friends", (HttpContext c) => Session(c, store, p => new FriendResponse { Friends = store.Friends(p) }));
            api.MapPost("/friends", (HttpContext c) => Session(c, store, p => store.Follow(p, Form(c, "player_id"), Form(c, "status"))));
            api.MapGet("/friends/search/{pid}", (HttpContext c, string pid) => Session(c, store, p => store.Search(p, pid)));
        }
    }
}
