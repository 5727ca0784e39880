/*
 * UI tests for the present box, normal, daily and event missions, the panel missions and the
 * box-draw special store, driven by taps on the Home scene. Each test loads Home, finds objects by
 * canvas path, and checks the client's shown texts, the client's cached currencies in
 * UserDataRepository and the server-side player record that Me reads. Run and Refused call the API
 * directly, which lets a test claim, draw or reset without the UI, either to set up a state or to
 * make the UI's data stale. Gems follows every claim with a currency reload, because the store's
 * checks read the client cache and not the server.
 */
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
        /// <summary>
        /// Every path in these tests starts with one of these two roots. Pages are full-screen
        /// pages and Dialogs are the popups shown above them.
        /// </summary>
        private const string Pages = "PageUICanvas/PageUI/", Dialogs = "DialogUICanvas/PageUI/";

        /// <summary>
        /// Resolve returns null for a path that is missing or inactive, so Active means "shown
        /// right now".
        /// </summary>
        private static bool Active(string path) => Commands.Resolve(path) != null;
        /// <summary>
        /// Gives null when the object isn't shown, so a wait such as `Shown(x) == "3"` stays false
        /// and doesn't throw while a page is still building.
        /// </summary>
        private static string Shown(string path) => Commands.Resolve(path)?.GetComponent<Text>().text;
        /// <summary>
        /// Takes the active direct children of the list whose names end in a digit and that have
        /// the named child, then gives those texts in child order. A template named without an
        /// index is skipped. For example, `_itemPrototype0` and `_itemPrototype1` are read, but an
        /// inactive `_itemPrototype2` is not.
        /// </summary>
        private static string[] Rows(string list, string text) =>
            Commands.Resolve(list).transform.Cast<Transform>().Where(t => t.gameObject.activeSelf && char.IsDigit(t.name[^1]) && t.Find(text) != null)
                .Select(t => t.Find(text).GetComponent<Text>().text).ToArray();

        /// <summary>The logged-in player as the server stand-in keeps them.</summary>
        private static GameServer.Player Me => Game.Server.Store.BySession(ObservableClient.headers["X-Session-Id"]);
        /// <summary>
        /// Adds up every server-side currency entry of this type, so a type the player has no entry
        /// for gives 0.
        /// </summary>
        private static int Held(int type) => Me.Currencies.Where(c => c.Type == type).Sum(c => c.Num);

        /// <summary>Loads Home and opens the page with the Home page's button.</summary>
        private static void Open(string button, Page page)
        {
            // The final wait also needs UIManager to have finished changing pages, because a tap
            // made during a transition or guard can be ignored.
            Game.Home();
            Game.Tap(Pages + "HomePage/" + button);
            Game.Until(() => Active(Pages + page + "Page") && !UIManager.Instance.isUIChangingOrGuarding);
        }

        private static T Run<T>(ObservableYieldInstruction<T> api) where T : ResponseBase
        {
            // Game.Run drives the request until it finishes. A failed request gives null, so a
            // caller that expects a refusal can ignore the result.
            Game.Run(api);
            return api.HasError ? null : api.Result;
        }

        /// <summary>Claims the player's presents (15 gems of type 11) and reloads the currencies.</summary>
        private static void Gems()
        {
            // When every present is already claimed this request can fail. Run then returns null,
            // and the reload below still brings the cache in line with the server.
            Run(ObservableClient.Post<PresentBoxResponse>("presentboxes/all"));
            // The claim changes only the server. Without this reload the client cache keeps the
            // old count, and the store would still judge the player short of gems.
            UserDataRepository.Instance.currencies = Run(ObservableClient.Get<CurrencyResponse>("currencies")).Currencies;
        }

        [Fact]
        public void ThePresentBoxListsPresentsWithTheDaysLoginBonusAndClaimsOneThenAllAndHomeCountsWhatIsLeft()
        {
            // The box opens on its first tab, which holds the four unclaimed presents. The badge
            // shows their count.
            Open("_present", Page.PresentBox);
            const string page = Pages + "PresentBoxPage/", rows = page + "_scroll";
            Assert.Equal(new[] { "夜光石x10", "カードx1", "夜光石x5", "Stonex50" }, Rows(rows, "_itemtext"));
            Assert.Equal("4", Shown(page + "_badgeFrame/_badge"));
            Assert.NotEmpty(Shown(rows + "/_itemPrototype0/_limit"));
            // The second tab holds one row that can't be claimed: it has no claim button and no
            // claim-all button.
            Game.Tap(page + "_tab/_tabs1");
            Assert.Equal(new[] { "夜光石x3" }, Rows(rows, "_itemtext"));
            Assert.False(Active(rows + "/_itemPrototype0/_receive") || Active(page + "_allReceive"));
            Game.Tap(page + "_tab/_tabs0");

            // A claim-all tapped while one claim runs is not sent.
            Game.Tap(rows + "/_itemPrototype0/_receive");
            // Commands.Tap fires at once without the waiting that Game.Tap does, so the claim-all
            // lands while the single claim's request is still running.
            Commands.Tap(page + "_allReceive");
            // Three rows left means only the first present was claimed. The assertions that follow
            // show the claim-all was dropped: the server holds 10 and not 15, and presents 2, 3
            // and 5 are still unclaimed.
            Game.Until(() => Rows(rows, "_itemtext").Length == 3);
            Assert.Equal((10, "3"), (UserDataRepository.Instance.currencies.Single(c => c.Type == 11).Num, Shown(page + "_badgeFrame/_badge")));
            Assert.Equal(10, Held(11));
            Assert.Equal(new[] { 2, 3, 5 }, Me.Presents.Where(x => x.State == 1).Select(x => x.Id));
            Game.Back();
            // Home's present count is read again on return, so it goes from 4 to 3.
            Game.Until(() => Shown(Pages + "HomePage/_presentNumFrame/_presentNum") == "3" && !UIManager.Instance.isUIChangingOrGuarding);

            Game.Tap(Pages + "HomePage/_present");
            Game.Tap(page + "_allReceive");
            Game.Until(() => !Active(page + "_allReceive"));
            // The claim-all adds the 5 still in the box to the earlier 10, and gives 50 of type 1
            // and one card 13.
            Assert.Equal((15, 50), (Held(11), Held(1)));
            Assert.Equal(1, Me.Cards.Single(c => c.CardId == 13).Num);
            Assert.DoesNotContain(Me.Presents, x => x.State == 1);
            // With nothing left, the page hides its badge and every row.
            Assert.False(Active(page + "_badgeFrame") || Active(rows + "/_itemPrototype0"));
            Assert.Equal(15, UserDataRepository.Instance.currencies.Single(c => c.Type == 11).Num);
            // An emptied box leaves no count on Home.
            Game.Back();
            Game.Until(() => Active(Pages + "HomePage/_present") && !UIManager.Instance.isUIChangingOrGuarding);
            Assert.False(Active(Pages + "HomePage/_presentNumFrame"));
        }

        [Fact]
        public void MissionsShowTabsWithBadgesAndAClaimMarksTheMissionReceived()
        {
            // The list opens on the normal tab. The normal and daily tabs each show a badge of 1,
            // and only the normal tab shows the new mark.
            Open("_mission", Page.Mission);
            const string page = Pages + "MissionPage/", rows = page + "_scroll";
            Assert.Equal(new[] { "はじめの一歩", "探偵の修行", "名探偵への道", "ようこそ" }, Rows(rows, "_name"));
            // The second row shows its progress as done/goal.
            Assert.Equal("1/3", Shown(rows + "/_itemPrototype1/_pg"));
            Assert.Equal(("1", "1"), (Shown(page + "_tabNormalBadgeFrame/_tabNormalBadge"), Shown(page + "_tabDailyBadgeFrame/_tabDailyBadge")));
            Assert.False(Active(page + "_tabEventBadgeFrame"));
            Assert.True(Active(page + "_tabNormalNew") && !Active(page + "_tabEventNew"));
            Assert.True(Active(rows + "/_itemPrototype2/_new") && Active(rows + "/_itemPrototype3/_clear"));
            // The third tab holds one locked mission, which shows its end time.
            Game.Tap(page + "_tab/_tabs2");
            Assert.Equal(new[] { "冬の事件" }, Rows(rows, "_name"));
            Assert.True(Active(rows + "/_itemPrototype0/_lock"));
            Assert.Equal("1/31 23:59 まで", Shown(rows + "/_itemPrototype0/_dateTimeFrame/_dateTime"));
            Game.Tap(page + "_tab/_tabs0");

            // Claiming the first normal mission hides its claim button, shows it as cleared and
            // clears the normal tab's badge, while the daily badge stays. On the server, mission
            // 101 moves to state 4 and 5 gems are added.
            Game.Tap(rows + "/_itemPrototype0/_receive");
            Game.Until(() => !Active(rows + "/_itemPrototype0/_receive"));
            Assert.True(Active(rows + "/_itemPrototype0/_clear"));
            Assert.False(Active(page + "_tabNormalBadgeFrame"));
            Assert.Equal("1", Shown(page + "_tabDailyBadgeFrame/_tabDailyBadge"));
            Assert.Equal((4, 5), (Me.Missions.Single(m => m.MissionId == 101).State, Held(11)));
            // The client cache is reloaded after the claim, so this waits for the same 5 to reach
            // UserDataRepository.
            Game.Until(() => UserDataRepository.Instance.currencies.Any(c => c.Type == 11 && c.Num == 5));
        }
    
        [Fact]
        public void TheSpecialStoreDrawsFromTheBoxShowsWhatIsLeftAndResetsInDevelopment()
        {
            Open("_store", Page.SpecialStore);
            const string page = Pages + "SpecialStorePage/", row = page + "_scroll/_itemPrototype0/", ask = Dialogs + "DoubleDialog/";
            // The box sells a draw for 5 gems. The reset button stays hidden while
            // Configs.IsDevelop is false.
            Assert.Equal(("探偵団の宝箱", "5"), (Shown(row + "_itemName"), Shown(row + "_price")));
            Assert.EndsWith("23:59まで", Shown(row + "_endDate"));
            Assert.False(Active(row + "_reset"));

            // Too few gems: the not-enough dialog, and No stays here.
            Game.Tap(row + "_buy");
            // The player holds no gems yet, so buying brings the not-enough dialog, and cancelling
            // it leaves the store open.
            Game.Until(() => Shown(ask + "_content") == "所持数が足りません。\nショップへ移動しますか？");
            Game.Tap(ask + "_cancel");
            Game.Until(() => !Active(ask));

            Gems();
            Game.Tap(row + "_buy");
            // After Gems the player holds 15, and the confirm dialog shows the count before and
            // after one draw of 5.
            Game.Until(() => Shown(ask + "_content") == "所持数 15 → 10\nガチャを引きますか？");
            Game.Tap(ask + "_submit");
            Game.Until(() => Shown(page + "_result/_itemName")?.Length > 0);
            // Box 1 holds three entries. One draw leaves 2 on the server and 10 gems in the client
            // cache.
            Assert.Equal(2, Me.Boxes[1].Sum());
            Assert.Equal(10, UserDataRepository.Instance.currencies.Single(c => c.Type == 11).Num);
            // The reference is kept because closing the result reloads the currencies into a new
            // list. Comparing references shows that the reload happened.
            var held = UserDataRepository.Instance.currencies;
            Game.Tap(page + "_resultClose");
            Game.Until(() => UserDataRepository.Instance.currencies != held && !UIManager.Instance.isUIChangingOrGuarding);

            // The contents: one entry gone (sold out), the other two at even odds.
            Game.Tap(row + "_detail");
            const string content = Dialogs + "SpecialStoreContentDialog/";
            Game.Until(() => Active(content + "_itemScrollView"));
            var entries = Enumerable.Range(0, 3).Select(i => content + "_itemScrollView/_elementPrototype" + i + "/").ToArray();
            // The order of the three entries isn't fixed, so their stock texts are sorted before
            // comparing. The drawn entry shows none left and is marked sold out. The other two
            // share the odds equally, at 1 of 2 each, which is 50%.
            Assert.Equal(new[] { "あと0回", "あと1回", "あと1回" }, entries.Select(e => Shown(e + "_stock")).OrderBy(x => x));
            Assert.Equal(1, entries.Count(e => Active(e + "_soldout")));
            Assert.Equal(2, entries.Count(e => Shown(e + "_rate") == "出現率：50%"));
            Game.Tap(content + "_close");
            Game.Until(() => !Active(content));

            // The reset button shows only in development builds and refills the box.
            Configs.IsDevelop = true;
            // IsDevelop is static, so the finally block restores it even when an assertion fails.
            // Otherwise the flag would leak into later tests.
            try
            {
                // The store page is closed and opened again so that it is built with the flag set
                // and shows the reset button.
                Game.Tap(page + "_close");
                Game.Tap(Pages + "HomePage/_store");
                Game.Tap(row + "_reset");
                Game.Until(() => Shown(Dialogs + "SingleDialog/_content") == "リセット成功");
                // The reset refills box 1 to three entries.
                Assert.Equal(3, Me.Boxes[1].Sum());
            }
            finally { Configs.IsDevelop = false; }
        }
    
        [Fact]
        public void PanelMissionsLinkOnReceiveAndCloseWhenAllAreReceived()
        {
            Game.Home();
            const string dialog = Dialogs + "PanelMissionDialog/";
            Game.Tap(Pages + "HomePage/_panel");
            // At first, tasks 0 and 1 can be claimed, task 1 already shows as cleared, and task 2
            // shows only a link. The whole-panel claim (_receive3) is hidden.
            Game.Until(() => Active(dialog + "_receive0") && !UIManager.Instance.isUIChangingOrGuarding);
            Assert.True(Active(dialog + "_receive1") && Active(dialog + "_clear1") && Active(dialog + "_link2"));
            Assert.False(Active(dialog + "_receive2") || Active(dialog + "_receive3") || Active(dialog + "_link0"));

            // The third task's link opens the special store, where a draw clears it.
            Game.Tap(dialog + "_link2");
            Game.Until(() => Active(Pages + "SpecialStorePage") && !Active(Dialogs + "PanelMissionDialog"));
            Gems();
            // The draw goes through the API, which meets task 2's condition. It costs 5 of the 15
            // gems.
            Run(ObservableClient.Get<BoxGachaBuyResponse>("boxgacha/buy/1"));
            Game.Tap(Pages + "SpecialStorePage/_close");
            // The panel state is reloaded by hand into the repository. Otherwise the dialog would
            // reopen with the task list from before the draw.
            UserDataRepository.Instance.panelMIssionModel = Run(ObservableClient.Get<MissionResponse>("missions/panel")).Missions;

            Game.Tap(Pages + "HomePage/_panel");
            // The tasks are claimed one at a time. Each wait makes sure the claim has finished
            // before the next tap.
            foreach (var task in new[] { 0, 1, 2 })
            {
                Game.Tap(dialog + "_receive" + task);
                Game.Until(() => !Active(dialog + "_receive" + task) && Active(dialog + "_clear" + task));
            }
            // The 10 left after the draw plus the 8 gems that the three task rewards add.
            Assert.Equal(10 + 3 + 5, Held(11));
            Game.Tap(dialog + "_receive3");
            // The whole-panel claim closes the dialog and takes the panel button off Home. The
            // server then holds every panel mission at state 4.
            Game.Until(() => !Active(Dialogs + "PanelMissionDialog") && !Active(Pages + "HomePage/_panel"));
            Assert.All(Me.PanelMissions, m => Assert.Equal(4, m.State));
        }

        [Fact]
        public void MissionRewardsOpenTheirDetailsAndAFailedClaimStillReloads()
        {
            Open("_mission", Page.Mission);
            const string rows = Pages + "MissionPage/_scroll/";
            // The third row's reward is a title list and opens the reward detail, while the second
            // row's reward is a card and opens the card detail.
            Game.Tap(rows + "_itemPrototype2/_info");
            Game.Until(() => Active(Dialogs + "RewardDetailDialog"));
            Assert.Equal(new[] { "Box Finder", "Panel Master" }, Rows(Dialogs + "RewardDetailDialog/_scrollReward", "_itemName"));
            Game.Tap(Dialogs + "RewardDetailDialog/_cancel");
            Game.Until(() => !Active(Dialogs + "RewardDetailDialog"));
            Game.Tap(rows + "_itemPrototype1/_info");
            Game.Until(() => Active(Dialogs + "CardDetailDialog"));
            Game.Back();
            Game.Until(() => !Active(Dialogs + "CardDetailDialog"));

            // Claimed elsewhere first: the server refuses, and the currencies and the list are reloaded all the same.
            Run(ObservableClient.Get<MissionResponse>("missions/receive/201"));
            Game.Tap(Pages + "MissionPage/_tab/_tabs1");
            Game.Tap(rows + "_itemPrototype0/_receive");
            // The refusal comes as an error dialog that contains the mission message.
            Game.Until(() => Shown(Dialogs + "SingleDialog/_content")?.Contains("この依頼の報酬は受け取れません。") == true);
            Game.Tap(Dialogs + "SingleDialog/_cancel");
            // After the error dialog closes, the currencies are reloaded anyway: the cache reaches
            // the 2 gems that the direct claim gave. The row keeps its button because the list was
            // reloaded from the server.
            Game.Until(() => UserDataRepository.Instance.currencies.Any(c => c.Type == 11 && c.Num == 2));
            Assert.True(Active(rows + "_itemPrototype0/_receive"));
        }

        /// <summary>The server's answer to a refused request: the ApiException's error code.</summary>
        private static int Refused<T>(ObservableYieldInstruction<T> api) where T : ResponseBase
        {
            Game.Run(api);
            // Fails the test if the request succeeded or failed with anything other than an
            // ApiException.
            return Assert.IsType<ApiException>(api.Error).error.Code;
        }

        [Fact]
        public void ClaimsAndDrawsAreRefusedOnceUsedUpOrShort()
        {
            Game.Home();
            Run(ObservableClient.Post<PresentBoxResponse>("presentboxes/1"));
            // A second claim of the same present is refused with 400.
            Assert.Equal(400, Refused(ObservableClient.Post<PresentBoxResponse>("presentboxes/1")));
            Run(ObservableClient.Get<MissionResponse>("missions/receive/101"));
            // After mission 101, a second claim of it, a claim of 102 and a claim of 900 are each
            // refused with 400.
            Assert.Equal(400, Refused(ObservableClient.Get<MissionResponse>("missions/receive/101")));
            Assert.Equal(400, Refused(ObservableClient.Get<MissionResponse>("missions/receive/102")));
            Assert.Equal(400, Refused(ObservableClient.Get<MissionResponse>("missions/receive/900")));
            // Present 1 gave 10 and mission 101 gave 5.
            Assert.Equal(10 + 5, Held(11));

            // Three draws of 5 empty the box of three; after a reset, one draw leaves too few gems for the next.
            Gems();
            // The claim-all adds the 5 left in the box, which makes 20. Three draws empty box 1
            // and leave 5, and the fourth draw is refused because the box is empty.
            for (int i = 0; i < 3; i++) Run(ObservableClient.Get<BoxGachaBuyResponse>("boxgacha/buy/1"));
            Assert.Equal(400, Refused(ObservableClient.Get<BoxGachaBuyResponse>("boxgacha/buy/1")));
            Assert.Equal((20 - 15, 1), (Held(11), Me.Cards.Single(c => c.CardId == 16).Num));
            Run(ObservableClient.Get<BoxGachaResetResponse>("boxgacha/reset/1"));
            Run(ObservableClient.Get<BoxGachaBuyResponse>("boxgacha/buy/1"));
            // After the reset one draw brings the gems to 0, so the next draw is refused because
            // the player is short, even though box 1 still holds 2.
            Assert.Equal(400, Refused(ObservableClient.Get<BoxGachaBuyResponse>("boxgacha/buy/1")));
            Assert.Equal((0, 2), (Held(11), Me.Boxes[1].Sum()));

            // On the client a short purchase asks to go to the shop.
            Gems();
            Game.Tap(Pages + "HomePage/_store");
            Game.Tap(Pages + "SpecialStorePage/_scroll/_itemPrototype0/_buy");
            Game.Until(() => Shown(Dialogs + "DoubleDialog/_content") == "所持数が足りません。\nショップへ移動しますか？");
            // Choosing yes in the not-enough dialog opens the shop's top page.
            Game.Tap(Dialogs + "DoubleDialog/_submit");
            Game.Until(() => Active(Pages + "ShopTopPage"));
        }
    }
}
