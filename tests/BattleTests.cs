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
            Engine.RunFor(1);
            UserDataRepository.Instance.tutorialKey = tutorialKey;
            Game.Run(BattleStarter.Instance.StartAiBattle(target, () => SceneManager.LoadScene("Battle"), type));
            Game.Until(() => Object.FindObjectOfType<BattleManager>() != null);
            if (tutorialKey.StartsWith("lesson_")) return;
            Idle();
        }

        /// <summary>Runs until the replay is over and the player may act.</summary>
        internal static void Idle() => Game.Until(() => BattleLogController.Instance?.LogIndex > 0 && Manager.IsSelfTurn && !BattleLogController.Instance.IsPlaying && !Object.FindObjectOfType<BattleApiProvider>().Connecting, 120);

        internal static FieldController Field(int number) => FieldManager.Instance.GetField(number);

        /// <summary>A finger taps the object where the (identity) cameras show it.</summary>
        internal static void Touch(Component target)
        {
            Engine.RunFor(0.5f);
            UnityEngine.Input.Press(target.transform.position);
            Engine.RunFrames(2);
            UnityEngine.Input.Release();
            Engine.RunFrames(2);
        }

        internal static void Drag(Component from, Component to)
        {
            Engine.RunFor(0.5f);
            UnityEngine.Input.Press(from.transform.position);
            Engine.RunFrames(2);
            UnityEngine.Input.Press(to.transform.position);
            Engine.RunFrames(2);
            UnityEngine.Input.Release();
            Engine.RunFrames(2);
        }

        internal static string Message => Player.Commands.Resolve("DialogUI/BattleSingleDialog")?.GetComponentInChildren<UnityEngine.UI.Text>().text;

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
    

        [Fact]
        public void ACardIsPlayedByTapAndSlotAndACardTheEnergyCannotPayIsRefused()
        {
            Start();
            var card = Cards.GetPlayerCard(1);
            Touch(card);
            Touch(card);
            Touch(Field(101));
            Idle();
            Assert.Same(card, Field(101).card);
            Assert.Equal(4, Cards.GetHandCardsCount(true));

            Drag(Cards.GetPlayerCard(2), Field(102));
            Game.Until(() => Message != null);
            Assert.Equal("エナジーが不足しています。", Message);
            Assert.Null(Field(102).card);
        }

        [Fact]
        public void TheTurnEndsTheCpuPlaysItsTurnAndAnAttackHitsTheCpu()
        {
            Start();
            Touch(Cards.GetPlayerCard(1));
            Touch(Cards.GetPlayerCard(1));
            Touch(Field(101));
            Idle();
            Touch(Object.FindObjectOfType<TurnEndButton>());
            Game.Until(() => !Manager.IsSelfTurn);
            Idle();
            Assert.NotNull(Field(201).card);
            Assert.Equal(2, Manager.GetEnergy(true).Count);

            Touch(Field(101));
            Touch(Field(200));
            Idle();
            Assert.Equal(3000 - 1200, Manager.GetHP(false).Value);
        }
    }
}
