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
    }
}
