// Stand-in for the game's server: the story progress of a started quest.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace GameServer
{
    internal static partial class Api
    {
        static partial void MapAdventure(RouteGroupBuilder api, Store store)
        {
            // step: 1 the story before the battle read (a battle starts), 2 battle lost, 3 battle won, 4 the story read to its end.
            api.MapGet("/story/progress/{token:int}/{step:int}", (HttpContext c, int token, int step) => Session(c, store, p => store.StoryProgress(p, token, step)));
        }
    }
}
