/*
 * Plays Battle scenes through the same taps, drags and holds a user would make, then checks the
 * board, the dialogs and the requests the server records. Most tests enter through one of three
 * starters. Start() goes through the solo AI page, Start(type, target, key) goes through
 * BattleStarter for lessons, tutorials and stories, and StartStory first obtains a story token and
 * battle id as the Adventure scene would. Idle is the synchronisation point after almost every
 * move, waiting until the replay and any request have finished on the player's turn. Play, Attack,
 * EndTurn and WinInTwoTurns build on it, so a move made without Idle may meet a board that has not
 * settled yet.
 */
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

        /// <summary>Opens the AI battle page on Home and taps Normal, which creates the battle and loads the scene; waits for the player's first turn.</summary>
        internal static void Start()
        {
            Game.Home(10);
            UIManager.Instance.ShowPage(Page.SoloAiBattle);
            Game.Tap("PageUICanvas/PageUI/SoloAiBattlePage/_normal");
            // The scene loads on a later frame, so the helper waits for its BattleManager to
            // exist.
            Game.Until(() => Object.FindObjectOfType<BattleManager>() != null);
            // Tests that use this starter always begin on the player's settled first turn.
            Idle();
        }

        /// <summary>On Home, creates a battle of this type as BattleStarter does for a lesson or a story, and loads the scene.</summary>
        internal static void Start(BattleType type, int target, string tutorialKey)
        {
            // The key is set before the battle is created. The story test passes an empty one.
            UserDataRepository.Instance.tutorialKey = tutorialKey;
            Game.Run(BattleStarter.Instance.StartLessonBattle(target, () => SceneManager.LoadScene("Battle"), type));
            // Unlike the other starter this one does not wait for the player's turn. Callers call
            // Idle themselves; the lesson test does so only after tapping away its tutorial
            // window.
            Game.Until(() => Object.FindObjectOfType<BattleManager>() != null);
        }

        /// <summary>Runs until the replay is over and the player may act.</summary>
        internal static void Idle() => Game.Until(() => BattleLogController.Instance?.LogIndex > 0 && Manager.IsSelfTurn && !BattleLogController.Instance.IsPlaying && !Object.FindObjectOfType<BattleApiProvider>().Connecting, 120);

        /// <summary>
        /// Slot numbers seen in these tests: 100 to 108 are the player's nine slots, with 101, 102
        /// and 104 taking cards, 100 refusing one, and 108 opening the energy list. 201 and 203
        /// hold CPU cards, and attacking 200 lowers the CPU's HP.
        /// </summary>
        internal static FieldController Field(int number) => FieldManager.Instance.GetField(number);

        /// <summary>A finger taps the object where the (identity) cameras show it, through the player's tap.</summary>
        internal static void Touch(Component target)
        {
            // Half a second of game time passes before each touch. The player's answer must start
            // with "tapped", so a touch that finds nothing fails at once.
            Engine.RunFor(0.5f);
            Assert.StartsWith("tapped", Player.Commands.Tap(Player.Commands.PathOf(target)));
        }

        internal static void Drag(Component from, Component to)
        {
            Engine.RunFor(0.5f);
            Assert.StartsWith("dragged", Player.Commands.Drag(Player.Commands.PathOf(from), Player.Commands.PathOf(to)));
        }

        /// <summary>
        /// Null while no single dialog is shown, which lets Until wait for a message to appear.
        /// </summary>
        internal static string Message => Player.Commands.Resolve("DialogUI/BattleSingleDialog")?.GetComponentInChildren<UnityEngine.UI.Text>().text;

        [Fact]
        public void TheBattleBootsAndBuildsTheBoardFromTheRefresh()
        {
            Start();
            // The counts fit 20-card decks. The player has 4 opening cards plus 1 turn draw,
            // giving a hand of 5, and 20 - 4 - 1 - 1 energy leaves 14 in the deck. The CPU has
            // only its 4 opening cards, leaving 16.
            Assert.Equal(5, Cards.GetHandCardsCount(true));
            Assert.Equal(4, Cards.GetHandCardsCount(false));
            Assert.Equal(10000, Manager.GetHP(true).Value);
            Assert.Equal(1, Manager.GetEnergy(true).Count);
            Assert.Equal(14, Manager.GetDeck(true).Count);
            Assert.Equal(16, Manager.GetDeck(false).Count);
            Assert.Equal(9, FieldManager.Instance.Fields.Count(f => f.isSelf));
        }
    

        [Fact]
        public void ACardIsPlayedByTapAndSlotAndACardTheEnergyCannotPayIsRefused()
        {
            Start();
            var card = Cards.GetPlayerCard(1);
            // A card is touched twice before its slot, the same sequence Play uses.
            Touch(card);
            Touch(card);
            Touch(Field(101));
            Idle();
            Assert.Same(card, Field(101).card);
            Assert.Equal(4, Cards.GetHandCardsCount(true));

            // With only one energy spent on the first card, the second card cannot be paid for, so
            // the slot stays empty and the message is shown.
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
            // During its turn the CPU placed a card on slot 201.
            Assert.NotNull(Field(201).card);
            // The player's second turn brings a second energy.
            Assert.Equal(2, Manager.GetEnergy(true).Count);

            Touch(Field(101));
            Touch(Field(200));
            Idle();
            // The CPU starts with 3000 HP, and card 1's attack takes 1200, leaving 1800.
            Assert.Equal(3000 - 1200, Manager.GetHP(false).Value);
        }
    

        /// <summary>Plays the card of this select id from the hand onto the slot.</summary>
        internal static void Play(long selectId, int place)
        {
            Touch(Cards.GetPlayerCard(selectId));
            Touch(Cards.GetPlayerCard(selectId));
            Touch(Field(place));
            Idle();
        }

        internal static void Attack(int from, int to)
        {
            Touch(Field(from));
            Touch(Field(to));
            Idle();
        }

        internal static void EndTurn()
        {
            Touch(Object.FindObjectOfType<TurnEndButton>());
            Game.Until(() => !Manager.IsSelfTurn);
            Idle();
        }

        /// <summary>Against a CPU of 3000 HP: a card a turn, each card attacking the CPU once it may.</summary>
        internal static void WinInTwoTurns(System.Action afterTheFirstCard = null)
        {
            Play(1, 101);
            afterTheFirstCard?.Invoke();
            EndTurn();
            Attack(101, 200);
            Play(2, 102);
            EndTurn();
            Attack(101, 200);
            Touch(Field(102));
            Touch(Field(200));
        }

        [Fact]
        public void TheMenuGivesUpAfterTheConfirmAndTheBattleIsLost()
        {
            Start();
            Touch(BattleButton.Get("btn_menu"));
            Game.Tap("DialogUI/BattleMenuDialog/_giveUp");
            Game.Until(() => Player.Commands.Resolve("DialogUI/BattleDoubleDialog") != null);
            Assert.Equal("ギブアップをしますか？", Player.Commands.Resolve("DialogUI/BattleDoubleDialog/_message").GetComponent<UnityEngine.UI.Text>().text);
            Game.Tap("DialogUI/BattleDoubleDialog/_positive");
            Game.Until(() => SceneManager.GetActiveScene().name == "Home", 60);
            // Store.Requests records each request as text, so the give-up is found by its command
            // parameter.
            Assert.Contains(Game.Server.Store.Requests, r => r.Contains("command=give_up"));
        }

        [Fact]
        public void TheTurnTimerEndsTheTurnOfARankMatchCpuBattle()
        {
            Game.Home(10);
            // The rank-match flag must be set before the battle is created to give the 60-second
            // turn timer.
            UserDataRepository.Instance.isRankMatchCPU = true;
            Game.Run(BattleStarter.Instance.StartAiBattle(101, () => SceneManager.LoadScene("Battle"), BattleType.CPU));
            Idle();
            Assert.Equal(60f, Object.FindObjectOfType<BattleTimer>().TimeLimit);
            // Running one second past the limit times out the player's turn 1. The CPU plays turn
            // 2, and Idle then waits for the player's turn 3.
            Engine.RunFor(61);
            Idle();
            Assert.Equal(3, Manager.CurrentTurn);
        }

        [Fact]
        public void ABattleWonAgainstTheCpuIsClosedAndReturnsHome()
        {
            Start();
            WinInTwoTurns();
            Game.Until(() => SceneManager.GetActiveScene().name == "Home", 60);
            // Winning closes the battle on the server under the id stored on the client.
            Assert.Contains(Game.Server.Store.Requests, r => r.StartsWith("GET /api/battle/close/" + UserDataRepository.Instance.battleId));
        }
    

        [Fact]
        public void ALessonOpensWithItsWindowGuidesTheFirstCardAndEndsOnItsResultPage()
        {
            Game.Home(10);
            // Lesson 1 is marked open on the client before the lesson battle starts.
            UserDataRepository.Instance.lessonModel = new[] { new LessonModel { LessonId = 1, Status = 1 } };
            Start(BattleType.CPU_JUN_LESSON, 1, "lesson_1");
            Game.Tap("PageUI/TutorialWindowPage/lessonTitleButton");
            Game.Tap("PageUI/TutorialWindowPage/okButton");
            Idle();
            // The lesson offers card 1 alone, so touching card 2 does not select it.
            Assert.Same(Cards.GetPlayerCard(1), Object.FindObjectOfType<InputController>().FirstSelectable);
            Touch(Cards.GetPlayerCard(2));
            Assert.False(Cards.GetPlayerCard(2).isSelect);
            // After the first card the lesson lights the turn end alone: a card is not taken.
            WinInTwoTurns(() =>
            {
                Assert.True(Object.FindObjectOfType<InputController>().TurnEndOnlySelectable);
                Touch(Cards.GetPlayerCard(2));
                Touch(Cards.GetPlayerCard(2));
                Assert.False(Cards.GetPlayerCard(2).isSelect);
            });
            Game.Until(() => Player.Commands.Resolve("PageUI/BattleResultLessonPage") != null, 60);
            Assert.Equal(10, UserDataRepository.Instance.lessonResult.Items[0].ItemNum);
            // The lesson is cleared and the next one opens.
            Assert.Equal(new[] { 2, 1, 0 }, Game.Server.Store.Lessons(Game.Server.Store.BySession(ObservableClient.headers["X-Session-Id"])).Select(l => l.Status));
            Game.Tap("PageUI/BattleResultLessonPage/closeButton");
            Game.Until(() => SceneManager.GetActiveScene().name == "Home");
        }

        [Fact]
        public void AStoryBattleGivenUpReportsTheLossToTheStoryAndReturnsHome()
        {
            Game.Home(10);
            // The quest and token are set by hand, so the loss report can be found by the known
            // token 123456.
            UserDataRepository.Instance.SetQuestData(new UserQuestModel { QuestId = 1 });
            UserDataRepository.Instance.token = 123456;
            Start(BattleType.CPU_QUEST, 1, "");
            Idle();
            Touch(BattleButton.Get("btn_menu"));
            Game.Tap("DialogUI/BattleMenuDialog/_giveUp");
            Game.Tap("DialogUI/BattleDoubleDialog/_positive");
            // Step 2 is the loss; the test ends once that request is recorded.
            Game.Until(() => Game.Server.Store.Requests.Any(r => r.StartsWith("GET /api/story/progress/123456/2")), 60);
        }
    

        [Fact]
        public void TheEnergyListShowsTheEnergyCardsTakenFromTheDeck()
        {
            Start();
            Touch(Field(108));
            Game.Until(() => Player.Commands.Resolve("DialogUI/BattleEnergyDialog") != null);
            // One row per energy card the player holds; opening the list does not change the
            // energy count.
            Assert.Equal(Manager.PlayerData.energies.Count, Player.Commands.Resolve("DialogUI/BattleEnergyDialog/_content").transform.childCount);
            Assert.Equal(1, Manager.GetEnergy(true).Count);
            Game.Tap("DialogUI/BattleEnergyDialog/_close");
            Game.Until(() => Player.Commands.Resolve("DialogUI/BattleEnergyDialog") == null);
        }

        [Fact]
        public void AnAssistIsUsedAfterItsConfirmAndItsTargetIsChosenFromTheCandidates()
        {
            Game.Home(10);
            Start(BattleType.CPU_TUTORIAL, 2, "tutorial_battle");
            Idle();
            Play(1, 104);
            EndTurn();
            var target = Field(201).card;
            Assert.NotNull(target);
            // Touching the assist placed on 104 asks for confirmation before anything happens.
            Touch(Field(104));
            Game.Until(() => Player.Commands.Resolve("DialogUI/BattleDoubleDialog") != null);
            Assert.Equal("Destroy an enemy card of this power or less.", Player.Commands.Resolve("DialogUI/BattleDoubleDialog/_message").GetComponent<UnityEngine.UI.Text>().text);
            Game.Tap("DialogUI/BattleDoubleDialog/_positive");
            Game.Until(() => Object.FindObjectOfType<InputController>().SelectionMode);
            // After the confirm, the CPU card within the assist's power is marked as a candidate.
            Assert.True(target.isSelect);
            Touch(Field(201));
            Idle();
            Assert.Null(Field(201).card);
            // The target is destroyed and the assist leaves its slot.
            Assert.Null(Field(104).card);
        }
    

        [Fact]
        public void TheMenuOpensTheBattleLogAndTheSettingsWhichCloseAndAHeldCardShowsItsDetail()
        {
            Start();
            Touch(BattleButton.Get("btn_menu"));
            Game.Tap("DialogUI/BattleMenuDialog/_log");
            Game.Until(() => Player.Commands.Resolve("DialogUI/BattleLogDialog") != null);
            // Eight opening draws, the turn start, its energy and its draw.
            Assert.Equal(11, Player.Commands.Resolve("DialogUI/BattleLogDialog/_content").transform.childCount);
            Game.Tap("DialogUI/BattleLogDialog/_close");
            Game.Until(() => Player.Commands.Resolve("DialogUI/BattleLogDialog") == null);

            Engine.RunFor(0.5f);
            // A press held for a second, unlike the half-second touches, opens the card's detail
            // dialog on release.
            Assert.StartsWith("holding", Player.Commands.Hold(Player.Commands.PathOf(Cards.GetPlayerCard(1))));
            Engine.RunFor(1);
            Assert.Equal("released", Player.Commands.Release());
            Game.Until(() => Player.Commands.Resolve("DialogUI/BattleCardDetailDialog") != null);

            // The settings page lies over the board, which takes no input meanwhile.
            Game.Tap("DialogUI/BattleCardDetailDialog/_close");
            Touch(BattleButton.Get("btn_menu"));
            Game.Tap("DialogUI/BattleMenuDialog/_settings");
            Game.Until(() => Player.Commands.Resolve("PageUI/MenuSettingPage") != null);
            Assert.False(Object.FindObjectOfType<InputController>().CanInput);
            Game.Tap("PageUI/MenuSettingPage/_close");
            Game.Until(() => Object.FindObjectOfType<InputController>().CanInput);
        }

        internal static string Shown(string path) => Player.Commands.Resolve(path)?.GetComponent<UnityEngine.UI.Text>().text;

        /// <summary>On Home at this exp, starts the story's quest and its battle as the Adventure scene does, and loads the scene.</summary>
        internal static void StartStory(int questId, int exp)
        {
            // The exp is written to the server's player record through the hook Home runs before
            // it loads; the test below starts from 350, which is level 4.
            Game.Home(10, before: () => Game.Server.Store.BySession(ObservableClient.headers["X-Session-Id"]).Common.Exp = exp);
            var quests = ObservableClient.Get<QuestResponse>("story/main");
            Game.Run(quests);
            UserDataRepository.Instance.SetQuestData(quests.Result.Quests.First(q => q.QuestId == questId));
            var start = ObservableClient.Get<QuestStartResponse>("story/start/main/" + questId);
            Game.Run(start);
            UserDataRepository.Instance.token = start.Result.Quests.Token;
            // Step 1 reports the start of the story's battle, and its response carries the battle
            // id the scene uses.
            var battle = ObservableClient.Get<StoryProgressResponse>($"story/progress/{start.Result.Quests.Token}/1");
            Game.Run(battle);
            UserDataRepository.Instance.battleId = battle.Result.Story.BattleId;
            // With this flag the result pages lead on to the Adventure scene for the end scenario.
            UserDataRepository.Instance.mustPlayEndAdv = true;
            SceneManager.LoadScene("Battle");
            Game.Until(() => Object.FindObjectOfType<BattleManager>() != null);
            Idle();
        }

        /// <summary>Taps PATH as a user types it in the player.</summary>
        private static void Tap(string path)
        {
            Engine.RunFor(0.5f);
            // Unlike Touch, the player's answer must echo the exact path, so a misnamed object
            // fails here.
            Assert.Equal("tapped " + path, Player.Commands.Tap(path));
        }

        [Fact]
        public void AStoryBattleWonByTapsAndDragsShowsItsRewardAndLevelUpAndGoesOnToTheEndScenario()
        {
            StartStory(1, 350);
            var battle = UserDataRepository.Instance.battleId;
            // The hand's cards 1 and 2, as dump names them: the first and third copies of the card (the CPU's come between).
            const string Card1 = "CardManager/_cardPrefab(Clone)#0", Card2 = "CardManager/_cardPrefab(Clone)#2";
            // Ends the turn, waits out the CPU's turn, then attacks the CPU with the card on slot
            // 101.
            void EndTurnAndAttack()
            {
                Tap("btn_turnend");
                Game.Until(() => !Manager.IsSelfTurn);
                Idle();
                Tap("field_101");
                Tap("field_200");
                Idle();
            }
            // The same moves as WinInTwoTurns, made through object names instead of components:
            // drag card 1, attack twice from 101, tap card 2 onto 102, then attack from 102.
            Assert.Equal("dragged " + Card1 + " to field_101", Player.Commands.Drag(Card1, "field_101"));
            Idle();
            EndTurnAndAttack();
            Tap(Card2);
            Tap(Card2);
            Tap("field_102");
            Idle();
            EndTurnAndAttack();
            Tap("field_102");
            Tap("field_200");
            // The text must match exactly, including the ideographic space U+3000 before the
            // count.
            Game.Until(() => Shown("PageUI/BattleResultStoryPage/rewardName") == "ゴールド\u3000×1000", 60);
            Assert.Contains(Game.Server.Store.Requests, r => r.StartsWith("GET /api/battle/close/" + battle));
            // From level 4 to 5: the level-up page, then the story page again at the new level.
            Game.Until(() => Player.Commands.Resolve("PageUI/BattleResultLevelupPage") != null);
            Game.Tap("PageUI/BattleResultLevelupPage/_next");
            Game.Until(() => Shown("PageUI/BattleResultStoryPage/level") == "5");
            Assert.Equal("450", Shown("PageUI/BattleResultStoryPage/levelExpSliderCount"));
            Game.Tap("PageUI/BattleResultStoryPage/_next");
            Game.Until(() => SceneManager.GetActiveScene().name == "Adventure");
        }

        [Fact]
        public void MovesOffTurnAreDroppedAndTheServersRefusalsOfAPlaceAndAnAttackAreShown()
        {
            Start();
            Touch(Cards.GetPlayerCard(1));
            Touch(Cards.GetPlayerCard(1));
            Touch(Field(100));
            // Slot 100 refuses the card; the dialog is closed and card 1, still in hand, is played
            // on 101.
            Game.Until(() => Message == "そこにはカードを置けません。");
            Game.Tap("DialogUI/BattleSingleDialog/_ok");
            Play(1, 101);

            Touch(Object.FindObjectOfType<TurnEndButton>());
            Game.Until(() => !Manager.IsSelfTurn && !Object.FindObjectOfType<BattleApiProvider>().Connecting);
            // Moves made during the CPU's turn must send no place request, so the count before and
            // after must match.
            var places = Game.Server.Store.Requests.Count(r => r.Contains("command=place"));
            Drag(Cards.GetPlayerCard(2), Field(102));
            Idle();
            Assert.Equal(places, Game.Server.Store.Requests.Count(r => r.Contains("command=place")));
            Assert.Null(Field(102).card);

            // By now Idle has brought back the player's turn, so the attack reaches the server,
            // and its refusal is shown.
            Attack(101, 203);
            Game.Until(() => Message == "このアニマは今攻撃することができません。");
        }

        [Fact]
        public void ATapOnTheOwnTurnCutsTheReplayAndTheDrawShort()
        {
            Start();
            int TurnStartFrames(bool tap)
            {
                Touch(Object.FindObjectOfType<TurnEndButton>());
                Game.Until(() => !Manager.IsSelfTurn);
                Game.Until(() => Manager.IsSelfTurn);
                var start = Time.frameCount;
                // The background: far from every card, slot and button.
                if (tap) UnityEngine.Input.Press(new Vector3(-9999, -9999, 0));
                // The press is held for two frames before release so it registers as one tap.
                Engine.RunFrames(2);
                UnityEngine.Input.Release();
                Idle();
                return Time.frameCount - start;
            }
            var played = TurnStartFrames(false);
            // If the untouched turn start took 300 frames, the tapped one must take fewer than
            // 150.
            Assert.True(TurnStartFrames(true) < played / 2);
        }
    }
}
