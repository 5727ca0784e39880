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
        private const string Pages = "PageUICanvas/PageUI/", Dialogs = "DialogUICanvas/PageUI/", Rank = Pages + "MultiRankMatchPage/";

        private static bool Active(string path) => Commands.Resolve(path) != null;
        private static string Shown(string path) => Commands.Resolve(path)?.GetComponent<Text>().text;

        /// <summary>Wins the battle against the CPU and waits for the first result page.</summary>
        private static void Win()
        {
            Game.Until(() => SceneManager.GetActiveScene().name == "Battle");
            BattleTests.Idle();
            BattleTests.WinInTwoTurns();
            Game.Until(() => Active("PageUI/BattleResultRankmatchPage/_next"), 60);
        }

        /// <summary>Taps each result page's next button in turn and lands on Home.</summary>
        private static void Next(params string[] pages)
        {
            foreach (var page in pages) Game.Tap("PageUI/" + page + "Page/_next");
            Game.Until(() => SceneManager.GetActiveScene().name == "Home", 60);
        }

        [Fact]
        public void AHomunculusDrawnAtStartIsFoughtFromItsDialogAndItsResultAddsItsPoints()
        {
            OpenRank(0, 5);
            Me.HomuRate = 100;
            Game.Tap(Rank + "_start");
            Game.Tap(Dialogs + "EventBattleDialog/_battleStart");
            Win();
            Assert.True(UserDataRepository.Instance.isHomunculusResult);
            Assert.Equal("0pt", Shown("PageUI/BattleResultRankmatchPage/rankmatchPt"));
            Game.Tap("PageUI/BattleResultRankmatchPage/_next");
            Game.Tap("PageUI/BattleResultMultiPage/_next");
            Game.Until(() => Active("PageUI/BattleResultHomuPage"));
            Assert.Equal("100pt", Shown("PageUI/BattleResultHomuPage/HomuGetPt"));
            Next("BattleResultHomu");
            Assert.Equal((1, 100, 0), (Me.HomuSelf, Me.HomuPoint, Me.HomuRate));
        }

        [Fact]
        public void ASantaDrawnAtStartIsFoughtAndLostAndItsResultCountsTheToyOfALoss()
        {
            OpenRank(0, 7);
            Me.XmasRate = 100;
            Game.Tap(Rank + "_start");
            Game.Tap(Dialogs + "EventBattleDialog/_battleStart");
            Game.Until(() => SceneManager.GetActiveScene().name == "Battle");
            BattleTests.Idle();
            BattleTests.Touch(Battle.BattleButton.Get("btn_menu"));
            Game.Tap("DialogUI/BattleMenuDialog/_giveUp");
            Game.Tap("DialogUI/BattleDoubleDialog/_positive");
            Game.Tap("PageUI/BattleResultRankmatchPage/_next");
            Game.Tap("PageUI/BattleResultMultiPage/_next");
            Game.Until(() => Active("PageUI/BattleResultChristmasPage"));
            Assert.Equal("おもちゃを1個獲得！（合計1個）", Shown("PageUI/BattleResultChristmasPage/ChristmasGetToy"));
            Next("BattleResultChristmas");
            Assert.Equal(1, Me.Toys[701].Total);
        }

        [Fact]
        public void ARankedCpuBattleWonShowsItsPointsAndTheRankUpItReaches()
        {
            OpenRank(3);
            Me.RankMatch.Point = 90;
            Game.Tap(Rank + "_start");
            Win();
            Assert.Equal("30pt", Shown("PageUI/BattleResultRankmatchPage/rankmatchPt"));
            Game.Tap("PageUI/BattleResultRankmatchPage/_next");
            Game.Until(() => Active("PageUI/BattleResultRankupPage"));
            Assert.Equal("B", UserDataRepository.Instance.rankMatchResultModel.AfterMultiData.Rank);
            Game.Tap("PageUI/BattleResultRankupPage/_next");
            Game.Tap("PageUI/BattleResultRankmatchPage/_next");
            Next("BattleResultMulti");
            Assert.Equal(120, Me.RankMatch.Point);
        }

        [Fact]
        public void ARankedCpuBattleWonInTheHalloweenEventGivesItsCandyAndChocolates()
        {
            OpenRank(3, 6);
            Game.Tap(Rank + "_start");
            Win();
            Game.Tap("PageUI/BattleResultRankmatchPage/_next");
            Game.Tap("PageUI/BattleResultMultiPage/_next");
            Game.Until(() => Active("PageUI/BattleResultHalloweenPage"));
            Assert.Equal("キャンディを30個獲得！", Shown("PageUI/BattleResultHalloweenPage/HalloweenGetCandy"));
            Game.Tap("PageUI/BattleResultHalloweenPage/_next");
            Next("BattleResultHalloween");
            Assert.Equal((30, 3), (Me.Candy, Me.Choco));
        }

        [Fact]
        public void AnEventBattleWhoseEventEndedBeforeItsResultGoesBackToTheTitleAndIsNotCounted()
        {
            OpenRank(0, 5);
            Me.HomuRate = 100;
            Game.Tap(Rank + "_start");
            Game.Tap(Dialogs + "EventBattleDialog/_battleStart");
            Game.Until(() => SceneManager.GetActiveScene().name == "Battle");
            Me.MultiSchedule.Single(s => s.EventId == 501).EndDate = "2026/01/02 00:00:00";
            BattleTests.Idle();
            BattleTests.WinInTwoTurns();
            Game.Until(() => Shown("DialogUI/SingleDialog/_content") == "日付が変わりました。\nタイトル画面へ戻ります", 60);
            Assert.False(PlayerPrefs.HasKey("prefix_playerprefs_battle_result"));
            Game.Tap("DialogUI/SingleDialog/_cancel");
            Game.Until(() => SceneManager.GetActiveScene().name == "Title");
            Assert.Equal(0, Me.HomuPoint);
        }
    }
}
