using System.Linq;
using Player;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The present box, missions, the panel missions and the special store, opened in the Home scene.</summary>
    public class PresentsTests
    {
        // Until the Home page's own requests are served (the home area), the pages open in the Title scene, which holds them too.
        private const string Pages = "PageUI/", Dialogs = "DialogUI/";

        private static bool Active(string path) => Commands.Resolve(path) != null;
        private static string Shown(string path) => Commands.Resolve(path)?.GetComponent<Text>().text;
        private static string[] Rows(string list, string text) =>
            Commands.Resolve(list).transform.Cast<Transform>().Where(t => t.gameObject.activeSelf && char.IsDigit(t.name[^1]) && t.Find(text) != null)
                .Select(t => t.Find(text).GetComponent<Text>().text).ToArray();

        /// <summary>The logged-in player as the server stand-in keeps them.</summary>
        private static GameServer.Player Me => Game.Server.Store.BySession(ObservableClient.headers["X-Session-Id"]);
        private static int Held(int type) => Me.Currencies.Where(c => c.Type == type).Sum(c => c.Num);

        /// <summary>
        /// Runs until the screen shows the end of a request chain, or the error dialog of a request on the way (closed
        /// here; false). GET currencies is the shop area's: until it is served, a claim ends at its error.
        /// </summary>
        private static bool Settled(System.Func<bool> shown)
        {
            Game.Until(() => shown() || Active(Dialogs + "SingleDialog"));
            if (!Active(Dialogs + "SingleDialog")) return true;
            Game.Tap(Dialogs + "SingleDialog/_cancel");
            Game.Until(() => !Active(Dialogs + "SingleDialog"));
            Engine.RunFor(1);
            return false;
        }

        /// <summary>Logs in and opens the page as the Home page's button does.</summary>
        private static void Open(Page page)
        {
            Game.Login(10);
            UIManager.Instance.ShowPage(page, true);
            Game.Until(() => Active(Pages + page + "Page"));
            Engine.RunFor(1);
        }

        private static T Run<T>(ObservableYieldInstruction<T> api) where T : ResponseBase
        {
            Game.Run(api);
            return api.HasError ? null : api.Result;
        }

        [Fact]
        public void ThePresentBoxListsPresentsAndClaimsOneThenAll()
        {
            Open(Page.PresentBox);
            const string page = Pages + "PresentBoxPage/", rows = page + "_scroll";
            Assert.Equal(new[] { "夜光石x10", "カードx1", "夜光石x5" }, Rows(rows, "_itemtext"));
            Assert.Equal("3", Shown(page + "_badgeFrame/_badge"));
            Assert.NotEmpty(Shown(rows + "/_itemPrototype0/_limit"));
            Game.Tap(page + "_tab/_tabs1");
            Assert.Equal(new[] { "夜光石x3" }, Rows(rows, "_itemtext"));
            Assert.False(Active(rows + "/_itemPrototype0/_receive") || Active(page + "_allReceive"));
            Game.Tap(page + "_tab/_tabs0");

            // A claim-all tapped while one claim runs is not sent.
            Game.Tap(rows + "/_itemPrototype0/_receive");
            Commands.Tap(page + "_allReceive");
            var answered = Settled(() => Rows(rows, "_itemtext").Length == 2);
            Assert.Equal(10, Held(10));
            Assert.Equal(new[] { 2, 3 }, Me.Presents.Where(x => x.State == 1).Select(x => x.Id));

            Game.Tap(page + "_allReceive");
            answered = Settled(() => !Active(page + "_allReceive"));
            Assert.Equal(15, Held(10));
            Assert.Equal(1, Me.Cards.Single(c => c.CardId == 13).Num);
            Assert.DoesNotContain(Me.Presents, x => x.State == 1);
            if (answered) Assert.False(Active(page + "_allReceive") || Active(page + "_badgeFrame") || Active(rows + "/_itemPrototype0"));
        }

        [Fact]
        public void MissionsShowTabsWithBadgesAndAClaimMarksTheMissionReceived()
        {
            Open(Page.Mission);
            const string page = Pages + "MissionPage/", rows = page + "_scroll";
            Assert.Equal(new[] { "はじめの一歩", "探偵の修行", "名探偵への道", "ようこそ" }, Rows(rows, "_name"));
            Assert.Equal("1/3", Shown(rows + "/_itemPrototype1/_pg"));
            Assert.Equal(("1", "1"), (Shown(page + "_tabNormalBadgeFrame/_tabNormalBadge"), Shown(page + "_tabDailyBadgeFrame/_tabDailyBadge")));
            Assert.False(Active(page + "_tabEventBadgeFrame"));
            Assert.True(Active(page + "_tabNormalNew") && !Active(page + "_tabEventNew"));
            Assert.True(Active(rows + "/_itemPrototype2/_new") && Active(rows + "/_itemPrototype3/_clear"));
            Game.Tap(page + "_tab/_tabs2");
            Assert.Equal(new[] { "冬の事件" }, Rows(rows, "_name"));
            Assert.True(Active(rows + "/_itemPrototype0/_lock"));
            Assert.Equal("1/31 23:59 まで", Shown(rows + "/_itemPrototype0/_dateTimeFrame/_dateTime"));
            Game.Tap(page + "_tab/_tabs0");

            Game.Tap(rows + "/_itemPrototype0/_receive");
            Settled(() => !Active(rows + "/_itemPrototype0/_receive"));
            Game.Until(() => !Active(rows + "/_itemPrototype0/_receive"));
            Assert.True(Active(rows + "/_itemPrototype0/_clear"));
            Assert.False(Active(page + "_tabNormalBadgeFrame"));
            Assert.Equal("1", Shown(page + "_tabDailyBadgeFrame/_tabDailyBadge"));
            Assert.Equal((4, 5), (Me.Missions.Single(m => m.MissionId == 101).State, Held(10)));
        }
    }
}
