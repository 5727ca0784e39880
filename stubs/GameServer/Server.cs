// Stand-in for the game's server: answers the API that the client calls and serves its storage, on loopback.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;
using Utf8Json;

namespace GameServer
{
    public sealed class Server : IDisposable
    {
        public const int DefaultPort = 8790;
        private readonly WebApplication _app;
        public string BaseUrl { get; }
        public string ApiUri => BaseUrl + "api/";
        public string StorageUri => BaseUrl + "storage/";
        public Store Store { get; }

        private Server(WebApplication app, string baseUrl, Store store) { _app = app; BaseUrl = baseUrl; Store = store; }

        /// <summary>Starts on 127.0.0.1 at the port (0: a free one), seeded from the data folder beside the program.</summary>
        public static Server Start(int port = DefaultPort)
        {
            var data = Path.Combine(AppContext.BaseDirectory, "data");
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            var app = builder.Build();
            var store = new Store(data);
            app.UseStaticFiles(new StaticFileOptions
            {
                FileProvider = new PhysicalFileProvider(Path.Combine(data, "storage")),
                RequestPath = "/storage",
                ServeUnknownFileTypes = true,
            });
            Api.Map(app, store);
            Task.Run(() => app.StartAsync()).GetAwaiter().GetResult();
            var address = app.Urls.First();
            return new Server(app, address.TrimEnd('/') + "/", store);
        }

        public void Dispose() => Task.Run(() => _app.StopAsync()).GetAwaiter().GetResult();

        public static void Main()
        {
            using var server = Start();
            Console.WriteLine("Game server stand-in on " + server.BaseUrl);
            Task.Delay(-1).Wait();
        }
    }

    /// <summary>The endpoints, each answering in the JSON the client's models read.</summary>
    internal static partial class Api
    {
        public const int SessionExpired = 100000;
        public const int InvalidParameter = 400;
        public const int NotFound = 404;

        public static void Map(WebApplication app, Store store)
        {
            var api = app.MapGroup("/api");
            app.Use((c, next) => { store.Requests.Enqueue(c.Request.Method + " " + c.Request.Path + c.Request.QueryString); return next(c); });
            app.MapGet("/prod", (HttpContext c) => News(c, store));
            api.MapGet("/build", () => new BuildResponse { Build = 10, Timestamp = Store.Now });
            api.MapPost("/auth", (HttpContext c) => store.Login(store.NewPlayer(Form(c, "device_info"))));
            api.MapGet("/auth/takeover", (HttpContext c) => Session(c, store, p => new TakeoverResponse { auth = new UserTakeoverModel { TakeoverCode = p.TakeoverCode } }));
            api.MapPost("/auth/takeover", (HttpContext c) => Session(c, store, p => store.Takeover(c.Request.Headers["X-Session-Id"], Form(c, "takeover_code"))));
            api.MapGet("/auth/{uuid}", (string uuid) => store.Login(uuid));
            api.MapGet("/commons", (HttpContext c) => Session(c, store, p => new CommonResponse { Commons = p.Common, Timestamp = Store.Now }));
            api.MapPost("/commons", (HttpContext c) => Session(c, store, p => store.UpdateCommon(p, c.Request.Form)));
            api.MapGet("/serialcode/revolve/{code}", (HttpContext c, string code) => Session(c, store, p => store.Redeem(p, code)));
            api.MapGet("/story/main", (HttpContext c) => Session(c, store, p => new QuestResponse { Quests = store.MainQuests(p) }));
            api.MapGet("/story/start/main/{id:int}", (HttpContext c, int id) => Session(c, store, p => store.StartQuest(p, id)));
            api.MapGet("/decks", (HttpContext c) => Session(c, store, p => new DeckResponse { Decks = store.Decks(p), Sleeves = store.Sleeves(p) }));
            // Each area's endpoints, in its own file (Api.{Area}.cs).
            MapHome(api, store);
            MapAdventure(api, store);
            MapBattle(api, store);
            MapCards(api, store);
            MapShop(api, store);
            MapPresents(api, store);
            MapProfile(api, store);
            MapSolo(api, store);
            MapMulti(api, store);
            MapEvents(api, store);
            // Every answer is written with the game's own model names, gzipped when the client asks with gz=dl.
            api.AddEndpointFilter(async (context, next) =>
            {
                var result = await next(context);
                return result is ResponseBase r ? new Json(r) : result;
            });
        }

        static partial void MapHome(RouteGroupBuilder api, Store store);
        static partial void MapAdventure(RouteGroupBuilder api, Store store);
        static partial void MapBattle(RouteGroupBuilder api, Store store);
        static partial void MapCards(RouteGroupBuilder api, Store store);
        static partial void MapShop(RouteGroupBuilder api, Store store);
        static partial void MapPresents(RouteGroupBuilder api, Store store);
        static partial void MapProfile(RouteGroupBuilder api, Store store);
        static partial void MapSolo(RouteGroupBuilder api, Store store);
        static partial void MapMulti(RouteGroupBuilder api, Store store);
        static partial void MapEvents(RouteGroupBuilder api, Store store);

        internal static string Form(HttpContext c, string key) => c.Request.HasFormContentType ? c.Request.Form[key].ToString() : "";

        /// <summary>Runs the action for the player of the request's session, or answers that the session is unknown.</summary>
        internal static ResponseBase Session(HttpContext c, Store store, Func<Player, ResponseBase> action)
        {
            var player = store.BySession(c.Request.Headers["X-Session-Id"]);
            if (player == null)
                return new DefaultResponse { Notifications = new ResponseBase.NotificationModel { Code = SessionExpired, Message = "セッションが切れました。タイトルに戻ります。" } };
            lock (store) return action(player);
        }

        public static T Error<T>(int code, string message) where T : ResponseBase, new() =>
            new T { Errors = new ResponseBase.ErrorModel { Code = code, Message = message } };

        private sealed class Json : IResult
        {
            private readonly ResponseBase _body;
            public Json(ResponseBase body) { _body = body; }
            public async Task ExecuteAsync(HttpContext c)
            {
                var bytes = JsonSerializer.Serialize<object>(_body);
                c.Response.ContentType = "application/json";
                if (c.Request.Query["gz"] == "dl")
                {
                    var zipped = new MemoryStream();
                    using (var gz = new GZipStream(zipped, CompressionLevel.Fastest, true)) gz.Write(bytes);
                    bytes = zipped.ToArray();
                }
                await c.Response.Body.WriteAsync(bytes);
            }
        }
    }
}
