/*
 * Plays the multi events end to end: opens the rank match page through OpenRank from the
 * statically imported MultiTests, forces or triggers an event enemy, fights with BattleTests
 * helpers, steps through the result pages and compares shown and stored values. Win, FightDrawn
 * and Next chain into one battle flow. OpenStatus runs a callback that seeds data before the
 * banner is tapped, so the status page loads those values. WithoutExceptions fails a step if any
 * exception is logged while it runs.
 */
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Tests.MultiTests;

namespace Tests
{
    /// <summary>The multi events (homunculus, halloween, christmas, valentine): lotteries, event battles and their results, status and rewards.</summary>
    public class EventTests
    {
        /// <summary>
        /// Rank is the rank match page prefix that FightDrawn, the debug lottery and OpenStatus all
        /// tap under.
        /// </summary>
        private const string Pages = "PageUICanvas/PageUI/", Dialogs = "DialogUICanvas/PageUI/", Rank = Pages + "MultiRankMatchPage/";

        private static bool Active(string path) => Commands.Resolve(path) != null;
        private static string Shown(string path) => Commands.Resolve(path)?.GetComponent<Text>().text;

        /// <summary>Wins the battle against the CPU and waits for the first result page.</summary>
        private static void Win()
        {
            // Win first waits for the Battle scene, since the battle helpers need it loaded.
            Game.Until(() => SceneManager.GetActiveScene().name == "Battle");
            BattleTests.Idle();
            BattleTests.WinInTwoTurns();
            // The extra argument allows a longer wait for the result page than the default.
            Game.Until(() => Active("PageUI/BattleResultRankmatchPage/_next"), 60);
        }

        /// <summary>Opens the rank page with this event (5 homunculus, 7 christmas), draws its enemy at the start for sure and accepts its battle.</summary>
        private static void FightDrawn(int eventType)
        {
            OpenRank(0, eventType);
            // Any type other than 5 sets XmasRate, so only 5 and 7 are meaningful here.
            if (eventType == 5) Me.HomuRate = 100; else Me.XmasRate = 100;
            Game.Tap(Rank + "_start");
            // The start tap brings up EventBattleDialog because the rate forces a draw, and
            // _battleStart accepts the fight.
            Game.Tap(Dialogs + "EventBattleDialog/_battleStart");
        }

        /// <summary>Taps each result page's next button in turn and lands on Home.</summary>
        private static void Next(params string[] pages)
        {
            // Every result page is tapped in order, then the wait for Home uses the longer limit.
            foreach (var page in pages) Game.Tap("PageUI/" + page + "Page/_next");
            Game.Until(() => SceneManager.GetActiveScene().name == "Home", 60);
        }

        [Fact]
        public void AHomunculusDrawnAtStartIsFoughtFromItsDialogAndItsResultAddsItsPoints()
        {
            FightDrawn(5);
            Win();
            Assert.True(UserDataRepository.Instance.isHomunculusResult);
            // The rank page shows 0pt for this battle, and the homunculus points appear on their
            // own page.
            Assert.Equal("0pt", Shown("PageUI/BattleResultRankmatchPage/rankmatchPt"));
            Game.Tap("PageUI/BattleResultRankmatchPage/_next");
            Game.Tap("PageUI/BattleResultMultiPage/_next");
            Game.Until(() => Active("PageUI/BattleResultHomuPage"));
            Assert.Equal("100pt", Shown("PageUI/BattleResultHomuPage/HomuGetPt"));
            // Won at the battle's third turn, within the homunculus's five: a speed clear.
            Assert.Equal(1, UserDataRepository.Instance.rankMatchResultModel.Homu_IsSpeedClear);
            Next("BattleResultHomu");
            // After the result, one homunculus is counted, 100 points are added and the rate is
            // back to 0.
            Assert.Equal((1, 100, 0), (Me.HomuSelf, Me.HomuPoint, Me.HomuRate));
            // A win after those turns is none.
            var slow = Game.Server.Store.CreateBattle(Me, BattleType.CPU, 3);
            // Turn 6 is past the five-turn limit, so the store's result reports no speed clear.
            slow.Turn = 6;
            slow.End(slow.First, 0);
            Assert.Equal(0, Game.Server.Store.EventResult(Me, 5, 501, slow.Id).RankMatchResult.Homu_IsSpeedClear);
        }

        [Fact]
        public void TheDebugLotteryDrawsTheHomunculusOnlyInDevelopAndFleeingItKeepsTheRankPage()
        {
            OpenRank(0, 5);
            // Outside develop mode the debug button brings up no event dialog.
            Game.Tap(Rank + "_debugBtnEvent");
            Engine.RunFor(1);
            Assert.False(Active(Dialogs + "EventBattleDialog"));
            // The develop flag is reset in finally so later tests see the default.
            Configs.IsDevelop = true;
            try
            {
                OpenRank(0, 5);
                Game.Tap(Rank + "_debugBtnEvent");
                // Fleeing needs two taps, cancel and then the confirmation.
                Game.Tap(Dialogs + "EventBattleDialog/_cancel");
                Game.Tap(Dialogs + "EventBattleDialog/_confirmYes");
                Game.Until(() => !Active(Dialogs + "EventBattleDialog") && !UIManager.Instance.isUIChangingOrGuarding);
                // Exactly one homunculus lottery request for event 501 was sent.
                Assert.Equal(1, Game.Server.Store.Requests.Count(r => r.StartsWith("GET /api/multibattle/homunculus/lottery/501/1")));
                // The debug label is compared exactly and shows a rate of 0% after the flee.
                Assert.Equal("デバッグ用\n出現率 : 0%", Shown(Rank + "_debugLot"));
                Assert.True(Active(Rank) && SceneManager.GetActiveScene().name == "Home");
            }
            finally { Configs.IsDevelop = false; }
        }

        [Fact]
        public void ASantaDrawnAtStartIsFoughtAndLostAndItsResultCountsTheToyOfALoss()
        {
            FightDrawn(7);
            Game.Until(() => SceneManager.GetActiveScene().name == "Battle");
            BattleTests.Idle();
            // Giving up through the battle menu loses the battle.
            BattleTests.Touch(Battle.BattleButton.Get("btn_menu"));
            Game.Tap("DialogUI/BattleMenuDialog/_giveUp");
            Game.Tap("DialogUI/BattleDoubleDialog/_positive");
            Game.Tap("PageUI/BattleResultRankmatchPage/_next");
            Game.Tap("PageUI/BattleResultMultiPage/_next");
            Game.Until(() => Active("PageUI/BattleResultChristmasPage"));
            Assert.Equal("おもちゃを1個獲得！（合計1個）", Shown("PageUI/BattleResultChristmasPage/ChristmasGetToy"));
            Next("BattleResultChristmas");
            // A loss still earns one toy, so toy 701's total is 1.
            Assert.Equal(1, Me.Toys[701].Total);
        }

        [Fact]
        public void ARankedCpuBattleWonShowsItsPointsTheRankUpItReachesItsBannerAndTheCampaignsReward()
        {
            OpenRank(3);
            // The asset bundles are downloaded so the result pages can load banner sprites.
            Game.Run(AssetBundleManager.Instance.Download());
            // Starting at 90 points, the 30 won make 120, which passes the slider maximum of 100
            // and brings up the rank-up page.
            Me.RankMatch.Point = 90;
            Game.Tap(Rank + "_start");
            Win();
            Assert.Equal(("30pt", "100"), (Shown("PageUI/BattleResultRankmatchPage/rankmatchPt"), Shown("PageUI/BattleResultRankmatchPage/rankupPtSliderMax")));
            Game.Tap("PageUI/BattleResultRankmatchPage/_next");
            Game.Until(() => Active("PageUI/BattleResultRankupPage"));
            // The rank-up text is compared exactly, markup included.
            Assert.Equal("<color=#FF2DE8>GOD S到達</color>で\n報酬がさらにアップします！", Shown("PageUI/BattleResultRankupPage/rewardupText"));
            Assert.Equal("B", UserDataRepository.Instance.rankMatchResultModel.AfterMultiData.Rank);
            // The partner cheers the new title (ROOKIE to HOPE) with its own voice.
            Assert.Contains(Sound.SoundDevice.History, h => h.EndsWith("/Lank_up2"));
            // Leaving the page kills its banner sequences, made only when the reward went up.
            WithoutExceptions(() =>
            {
                // Back from the rank-up page, the slider maximum becomes 300 for the new rank.
                Game.Tap("PageUI/BattleResultRankupPage/_next");
                Game.Until(() => Shown("PageUI/BattleResultRankmatchPage/rankupPtSliderMax") == "300");
                Engine.RunFor(1);
            });
            Game.Tap("PageUI/BattleResultRankmatchPage/_next");
            // The multi result page shows the "hope" banner sprite once it has loaded.
            Game.Until(() => Commands.Resolve("PageUI/BattleResultMultiPage/banner")?.GetComponent<Image>().sprite?.name == "hope");
            Next("BattleResultMulti", "BattleResultCampaign");
            // The stored points are 120 and one campaign use has been spent, leaving 2.
            Assert.Equal((120, 2), (Me.RankMatch.Point, Me.CampaignRest));
        }

        [Fact]
        public void ARankedCpuBattleWonInTheHalloweenEventGivesItsCandyAndChocolatesAndHomeClearsItsFlag()
        {
            OpenRank(3, 6);
            Game.Tap(Rank + "_start");
            Win();
            Game.Tap("PageUI/BattleResultRankmatchPage/_next");
            Game.Tap("PageUI/BattleResultMultiPage/_next");
            Game.Until(() => Active("PageUI/BattleResultHalloweenPage"));
            // The candy text is compared exactly: 30 candies for this win.
            Assert.Equal("キャンディを30個獲得！", Shown("PageUI/BattleResultHalloweenPage/HalloweenGetCandy"));
            Game.Tap("PageUI/BattleResultHalloweenPage/_next");
            Next("BattleResultHalloween");
            // The win gives 30 candies and 3 chocolates.
            Assert.Equal((30, 3), (Me.Candy, Me.Choco));
            // Home clears the result flags, so a later battle's result isn't sent as a halloween one.
            Game.Until(() => !UserDataRepository.Instance.isHalloweenResult);
        }

        [Fact]
        public void AnEventBattleWhoseEventEndedBeforeItsResultGoesBackToTheTitleAndIsNotCounted()
        {
            FightDrawn(5);
            Game.Until(() => SceneManager.GetActiveScene().name == "Battle");
            // The event's end date is changed while the battle runs, so its result no longer
            // belongs to a running event.
            Me.MultiSchedule.Single(s => s.EventId == 501).EndDate = "2026/01/02 00:00:00";
            BattleTests.Idle();
            BattleTests.WinInTwoTurns();
            Game.Until(() => Shown("DialogUI/SingleDialog/_content") == "日付が変わりました。\nタイトル画面へ戻ります", 60);
            // No pending battle result is kept in PlayerPrefs, so the battle is never sent later.
            Assert.False(PlayerPrefs.HasKey("prefix_playerprefs_battle_result"));
            Game.Tap("DialogUI/SingleDialog/_cancel");
            Game.Until(() => SceneManager.GetActiveScene().name == "Title");
            // The homunculus points stay at 0.
            Assert.Equal(0, Me.HomuPoint);
        }

        private const string Status = Pages + "MultiEventStatusPage/";

        /// <summary>
        /// Press waits until the target exists and the UI is settled, taps it, then runs one frame
        /// so the tap's handlers start.
        /// </summary>
        private static void Press(string path)
        {
            Game.Until(() => Active(path) && !UIManager.Instance.isUIChangingOrGuarding);
            Game.Tap(path);
            Engine.RunFrames(1);
        }

        /// <summary>Opens the running event's status page from the rank match banner.</summary>
        private static void OpenStatus(int eventType, System.Action before)
        {
            // The callback runs after the rank page opens and before the banner tap, so the status
            // page reads the seeded values.
            OpenRank(0, eventType);
            before();
            Game.Tap(Rank + "_bannerBtn");
            Game.Until(() => Active(Pages + "MultiEventStatusPage") && !UIManager.Instance.isUIChangingOrGuarding);
        }

        [Fact]
        public void TheHomunculusStatusOpensWithoutAnErrorAndShowsItsPoints()
        {
            WithoutExceptions(() =>
            {
                // The christmas tab the page selects while it starts stays silent: its status is never loaded here.
                OpenStatus(5, () => (Me.HomuSelf, Me.HomuPoint) = (2, 300));
                // Status tab eventUI0 shows the homunculus count and points that were seeded.
                Assert.Equal(new[] { "2体", "300pt" }, new[] { "self", "point" }.Select(f => Shown(Status + "eventUI0/" + f)));
                // A few more frames let any late start-up error be logged inside the check.
                Engine.RunFrames(3);
            });
        }

        /// <summary>
        /// Exceptions logged while act runs are collected and asserted empty. The handler is
        /// removed in finally even when act fails.
        /// </summary>
        static void WithoutExceptions(System.Action act)
        {
            var errors = new System.Collections.Generic.List<string>();
            Application.LogCallback log = (text, stack, type) => { if (type == LogType.Exception) lock (errors) errors.Add(text); };
            Application.logMessageReceived += log;
            try { act(); lock (errors) Assert.Empty(errors); }
            finally { Application.logMessageReceived -= log; }
        }

        [Fact]
        public void TheHalloweenStatusShowsTheCandyAndRankAndItsChocolateRewardIsClaimedOnce()
        {
            // Candy, chocolates and the player name are seeded, and the first ranking row must
            // show that name at rank 1.
            OpenStatus(6, () => (Me.Candy, Me.Choco, Me.Common.Name) = (10000, 4, "Top"));
            const string ui = Status + "eventUI1/";
            Assert.Equal(new[] { "Top", "1位" }, new[] { "_name", "_ranking" }.Select(f => Shown(ui + "halloweenUIRanking/scroll/_itemPrototype0/" + f)));
            Assert.Equal(new[] { "10000個", "1位" }, new[] { "candy", "ranking" }.Select(f => Shown(ui + "halloweenUIStatus/" + f)));
            // Card returns the held count of card 15, or 0 when none is held.
            int Card() => Me.Cards.FirstOrDefault(c => c.CardId == 15)?.Num ?? 0;
            // The button is captured before the tap, because after the claim it hides and can no
            // longer be resolved.
            var (card, get) = (Card(), Commands.Resolve(ui + "halloweenUIProgress/getReward").GetComponent<Button>());
            Press(ui + "halloweenUIProgress/getReward");
            Game.Until(() => !get.gameObject.activeSelf);
            Assert.Equal(card + 1, Card());
            get.onClick.Invoke(); // a second tap that came in before the button hid
            // The second claim opens a dialog and adds no card.
            Game.Until(() => Shown(Dialogs + "SingleDialog/_content")?.Contains("受け取れる報酬はありません。") == true);
            Assert.Equal(card + 1, Card());
        }

        /// <summary>The player id and rank that the ranking's first row shows.</summary>
        private static string[] Ranked(string ranking) => new[] { "_playerId", "_ranking" }.Select(f => Shown(Status + ranking + "/scroll/_itemPrototype0/" + f)).ToArray();

        [Fact]
        public void TheChristmasSockOfTheLastDaysToysIsGotOnceFromItsStatus()
        {
            // One sock reward, 12 sock toys and a toy 701 total of 10000 are seeded.
            OpenStatus(7, () => (Me.SockReward, Me.SockToys, Me.Toys[701]) = (1, 12, (10000, 0, System.DateTime.Today)));
            Assert.Equal(new[] { "ID:" + Me.Common.PlayerId, "1位" }, Ranked("eventUI2/christmasUIRanking"));
            const string status = Status + "eventUI2/christmasUIStatus/";
            Press(status + "getFrame/get");
            Game.Until(() => Active(Dialogs + "EventChristmasDialog"));
            // Claiming clears the sock reward, and the dialog names the item given.
            Assert.Equal(0, Me.SockReward);
            Assert.Contains("Stone", Shown(Dialogs + "EventChristmasDialog/_itemName"));
            Game.Tap(Dialogs + "EventChristmasDialog/_cancel1");
            Game.Until(() => !Active(Dialogs + "EventChristmasDialog"));
            // After the dialog closes, the get frame is hidden but the status stays.
            Assert.True(Active(status) && !Active(status + "getFrame"));
        }

        [Fact]
        public void AValentineProgressRewardClaimedPlaysItsStory()
        {
            OpenStatus(7, () =>
            {
                // Event 701 is removed from both the stored and the client schedules, so the
                // status page shows the valentine tab.
                Me.MultiSchedule.RemoveAll(s => s.EventId == 701);
                UserDataRepository.Instance.multiBattleHomeModel.Schedule = UserDataRepository.Instance.multiBattleHomeModel.Schedule.Where(s => s.EventId != 701).ToArray();
                // Toy 204 is seeded with a count of 3.
                Me.Toys[204] = (3, 0, System.DateTime.Today);
            });
            Assert.Equal(new[] { "ID:" + Me.Common.PlayerId, "1位" }, Ranked("eventUI3/valentineUIRanking"));
            // Tab 2 of the valentine UI holds the progress reward.
            Press(Status + "eventUI3/tab/_tabs2");
            Press(Status + "eventUI3/valentineUIProgress/getReward");
            Game.Until(() => SceneManager.GetActiveScene().name == "Adventure");
            Assert.Equal("v_map01_1", UserDataRepository.Instance.playingEventAdv);
            // The claim is recorded as "204/3" and its story opens in the Adventure scene.
            Assert.Contains("204/3", Me.Claimed);
        }

        [Theory]
        [InlineData(5, "eventUI0/reward", "1-1000 1001-5000 | 100 300")]
        [InlineData(6, "eventUI1/halloweenUIStatus/pointReward", "1-1 2-100 | True False")]
        [InlineData(7, "eventUI2/christmasUIStatus/rewardList", "1-10 | 1-9 10-9999")]
        public void AnEventsRewardListGroupsItsRewardsByRange(int eventType, string button, string rewards)
        {
            // Candy is seeded at 50 for every case, which is what makes the halloween point
            // rewards read True and then False.
            OpenStatus(eventType, () => Me.Candy = 50);
            Press(Status + button);
            Game.Until(() => Active(Pages + "MultiRewardPage") && !UIManager.Instance.isUIChangingOrGuarding);
            var repo = UserDataRepository.Instance;
            string Ranges(System.Collections.Generic.IEnumerable<RewardListModel> l) => string.Join(" ", l.Select(r => r.Min + "-" + r.Max));
            // Each event keeps its lists in different repository fields, so the chained condition
            // builds the same "ranges | second list" text from the fields that type uses.
            Assert.Equal(rewards, eventType == 5 ? Ranges(repo.totalRewardList) + " | " + string.Join(" ", repo.rankMatchPointReward.Select(r => r.Point))
                : eventType == 6 ? Ranges(repo.rankingRewardList) + " | " + string.Join(" ", repo.rankMatchPointReward.Select(r => r.IsGet))
                : Ranges(repo.rankingRewardList) + " | " + Ranges(repo.eventChristmasSockRewardModel));
        }
    }
}
