// Stand-in for the game's server: the gacha, prebuilt deck, currency and gem shop endpoints.
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Builder;

namespace GameServer
{
    internal static partial class Api
    {
        static partial void MapShop(RouteGroupBuilder api, Store store)
        {
            api.MapGet("/gachas", (HttpContext c) => Session(c, store, p => store.Gachas(p)));
            api.MapGet("/gachas/details/{id:int}", (HttpContext c, int id) => Session(c, store, p => store.GachaDetails(id)));
            api.MapGet("/gachas/exec/{id:int}/{count:int}", (HttpContext c, int id, int count) => Session(c, store, p => store.ExecGacha(p, id, count)));
            api.MapGet("/gachas/buy/{id:int}", (HttpContext c, int id) => Session(c, store, p => store.BuyDeck(p, id)));
            api.MapGet("/currencies", (HttpContext c) => Session(c, store, p => new CurrencyResponse { Currencies = p.Currencies, Items = p.Items }));
            api.MapGet("/shops/{birthday}", (HttpContext c, string birthday) => Session(c, store, p => store.ShopList(p, birthday)));
            api.MapGet("/shops/buy/{id:int}/{platform:int}", (HttpContext c, int id, int platform) => Session(c, store, p => store.BuyShop(p, id, platform)));
            api.MapPost("/shops/callback", (HttpContext c) => Session(c, store, p => store.ShopCallback(p, Form(c, "product_id"), Form(c, "json"))));
        }
    }
}
