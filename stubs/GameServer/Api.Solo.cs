// Stand-in for the game's server: the solo endpoints (partner stories, lessons, emote set, partners).
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Builder;

namespace GameServer
{
    internal static partial class Api
    {
        static partial void MapSolo(RouteGroupBuilder api, Store store)
        {
            api.MapGet("/story/partner", (HttpContext c) => Session(c, store, p => new PartnerQuestResponse { PartnerQuests = store.PartnerQuests(p), Partners = store.Partners(p) }));
            api.MapGet("/story/start/partner/{id:int}", (HttpContext c, int id) => Session(c, store, p => store.StartPartnerQuest(p, id)));
            api.MapGet("/lesson", (HttpContext c) => Session(c, store, p => new LessonResponse { Lesson = store.Lessons(p) }));
            api.MapPost("/emote", (HttpContext c) => Session(c, store, p => store.SetEmoteDeck(p, Form(c, "emote_deck"))));
        }
    }
}
