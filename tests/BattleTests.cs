using System.Linq;
using Battle;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>The Battle scene against the CPU, begun as the solo pages begin it, played through the board.</summary>
    public class BattleTests
    {
        internal static BattleManager Manager => BattleManager.Instance;
        internal static CardManager Cards => CardManager.Instance;

        /// <summary>Creates a battle as BattleStarter does for the AI battle page, loads the scene and waits for the player's first turn.</summary>
        internal static void Start(BattleType type = BattleType.CPU, int target = (int)AiBattleDifficulty.Normal, string tutorialKey = "")
        {
            Game.Home(10);
            UserDataRepository.Instance.tutorialKey = tutorialKey;
            Game.Run(BattleStarter.Instance.StartAiBattle(target, () => SceneManager.LoadScene("Battle"), type));
            Game.Until(() => Object.FindObjectOfType<BattleManager>() != null);
            if (tutorialKey.StartsWith("lesson_")) return;
            Idle();
        }

        /// <summary>Runs until the replay is over and the player may act.</summary>
        internal static void Idle() => Game.Until(() => BattleLogController.Instance?.LogIndex > 0 && Manager.IsSelfTurn && !BattleLogController.Instance.IsPlaying && !Object.FindObjectOfType<BattleApiProvider>().Connecting, 120);

        [Fact]
        public void TheBattleBootsAndBuildsTheBoardFromTheRefresh()
        {
            Start();
            Assert.Equal(5, Cards.GetHandCardsCount(true));
            Assert.Equal(4, Cards.GetHandCardsCount(false));
            Assert.Equal(10000, Manager.GetHP(true).Value);
            Assert.Equal(1, Manager.GetEnergy(true).Count);
            Assert.Equal(15, Manager.GetDeck(true).Count);
            Assert.Equal(16, Manager.GetDeck(false).Count);
            Assert.Equal(9, FieldManager.Instance.Fields.Count(f => f.isSelf));
        }
    }
}
