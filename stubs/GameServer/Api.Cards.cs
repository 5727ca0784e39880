// Stand-in for the game's server: the card and deck endpoints.
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Builder;

namespace GameServer
{
    internal static partial class Api
    {
        static partial void MapCards(RouteGroupBuilder api, Store store)
        {
            api.MapGet("/cards", (HttpContext c) => Session(c, store, p => store.Cards(p)));
            api.MapPost("/cards/powerup", (HttpContext c) => Session(c, store, p => store.Powerup(p, Form(c, "card_id"), Form(c, "materials"))));
            api.MapPost("/decks/{id:int}", (HttpContext c, int id) => Session(c, store, p => store.UpdateDeck(p, id, c.Request.Form)));
            api.MapPost("/decks/{id:int}/auto/{type:int}", (HttpContext c, int id, int type) => Session(c, store, p => store.AutoDeck(p, id, type)));
        }
    }
}
