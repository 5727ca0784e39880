/*
 * Tests of Home's solo menu: main and partner story lists, story starts and replays, story
 * battles, lessons, the AI battle, partner and costume choice, the emote set, and the tutorial
 * window. Story progress is set up by writing into the server-side player (Cleared,
 * PartnerQuestStates, Lessons) before the client reads it. Game.Home's callback sets the client's
 * repository fields before Home loads, so Home decides where to open from them. The tests check
 * pages, scenes, repository fields, server state, and lines the game logged, which Log gathers for
 * the whole class. Battles are finished with the BattleTests helpers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The solo menu from Home: story lists, stories, lessons, AI battle, partner, emotes, tutorial window.</summary>
    public class SoloTests
    {
        private const string P = "PageUICanvas/PageUI/";
        private const string D = "DialogUICanvas/PageUI/";
        private static bool Active(string path) => Commands.Resolve(path) != null;
        private static string Shown(string path) => Commands.Resolve(path)?.GetComponent<Text>().text;
        /// <summary>
        /// The sprite name of an Image. It throws if the path isn't shown.
        /// </summary>
        private static string Sprite(string path) => Commands.Resolve(path).GetComponent<Image>().sprite.name;
        /// <summary>
        /// The server-side record of the logged-in player. Writing into it changes what the server
        /// answers next.
        /// </summary>
        private static GameServer.Player Server => Game.Server.Store.BySession(ObservableClient.headers["X-Session-Id"]);

        /// <summary>Every line the game logged (requests log their URL).</summary>
        private static readonly List<string> Log = new List<string>();
        /// <summary>
        /// The static constructor subscribes once for the class. The lock keeps Logged from reading
        /// the list while the handler adds to it. Entries are never removed, so Logged matches
        /// anything logged since the class was first used.
        /// </summary>
        static SoloTests() { Application.logMessageReceived += (text, stack, type) => { lock (Log) Log.Add(text); }; }
        private static bool Logged(string part) { lock (Log) return Log.Any(l => l.Contains(part)); }

        /// <summary>
        /// Searches the children of every root object, including inactive ones. First throws when
        /// no such component exists.
        /// </summary>
        private static T Find<T>() where T : Component =>
            Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).SelectMany(t => t.GetComponentsInChildren<T>(true)).First();

        /// <summary>The solo menu's button, from Home.</summary>
        private static void Solo(string button)
        {
            // Opens the solo menu from Home, then taps the button for that menu entry.
            Game.Tap(P + "HomePage/_solo");
            Game.Tap(P + "SoloTopPage/" + button + "/_button");
        }

        [Fact]
        public void TheSoloMenuOpensEachOfItsPagesAndItsBackLeavesIt()
        {
            Game.Home(10);
            Game.Tap(P + "HomePage/_solo");
            // Each pair gives the solo menu's button and the page name that it opens.
            foreach (var (button, page) in new[] { ("_storyMain", "SoloMainStory"), ("_storyPartner", "SoloPartnerStory"), ("_lesson", "SoloLesson"),
                         ("_aiBattle", "SoloAiBattle"), ("_partner", "SoloPartner"), ("_emote", "SoloEmote") })
            {
                Game.Tap(P + "SoloTopPage/" + button + "/_button");
                Game.Until(() => Active(P + page + "Page") && !Active(P + "SoloTopPage"));
                // HidePage returns to the solo menu, which must be shown again before the next
                // button is tapped.
                UIManager.Instance.HidePage();
                Game.Until(() => Active(P + "SoloTopPage"));
            }
            Assert.True(UserDataRepository.Instance.isBattleResult);
            ((IBackButton)Find<SoloTopPage>()).OnBack();
            Game.Until(() => !Active(P + "SoloTopPage"));
            Assert.False(UserDataRepository.Instance.isBattleResult);
        }

        /// <summary>The story list of a chapter (1-based), reached through the main story's tile.</summary>
        private static void Chapter(int chapter)
        {
            Solo("_storyMain");
            // Tiles are numbered from 0, so chapter 2 is `_itemPrototype1`.
            Game.Tap(P + "SoloMainStoryPage/_scroll/_itemPrototype" + (chapter - 1) + "/_button");
            Game.Until(() => Active(P + "SoloStoryListPage/_scroll"));
        }

        private static void Cleared(params int[] quests)
        {
            // State 2 is the value these tests use for a cleared quest. The client sees it on its
            // next request.
            foreach (var id in quests) Server.QuestStates[id] = 2;
        }

        [Fact]
        public void TheMainStoryShowsItsChaptersAndThePartnerStoryItsPartnersEachOpeningItsStoryList()
        {
            Game.Home(10);
            Chapter(2);
            // Chapter 2's list holds only quest 4.
            Assert.Equal(new[] { 1, 2 }, UserDataRepository.Instance.displayingChapters.Select(c => c.Id));
            Assert.Equal("_sprites0", Sprite(P + "SoloMainStoryPage/_scroll/_itemPrototype0/_imageList"));
            Assert.Equal(new[] { 4 }, UserDataRepository.Instance.displayingStoryQuests.Select(q => q.QuestId));

            Game.Home(10);
            Solo("_storyPartner");
            Game.Until(() => Active(P + "SoloPartnerStoryPage/_itemPrototype1"));
            Assert.Equal("Partner 2", Shown(P + "SoloPartnerStoryPage/_itemPrototype1/_name"));
            Game.Tap(P + "SoloPartnerStoryPage/_itemPrototype1/_button");
            Game.Until(() => Active(P + "SoloStoryListPage"));
            // The partner's list holds quests 4 and 3, highest number first, and its second row
            // shows quest 3's title.
            Assert.Equal(new[] { 4, 3 }, UserDataRepository.Instance.displayingPartnerQuests.Select(q => q.QuestId));
            Assert.Equal("Partner Quest 3", Shown(P + "SoloStoryListPage/_scroll/_itemPrototype1/_titleText"));
        }

        [Fact]
        public void AStoryListShowsItsRowsStatesTheAppealAndTheMultiButtonOnlyPastTheLastChapter()
        {
            Game.Home(10);
            Cleared(1);
            UserDataRepository.Instance.isStoryAppeal = true;
            Chapter(1);
            // With isStoryAppeal set, opening the list shows the appeal dialog.
            Game.Until(() => Active(D + "AppealDialog"));
            var locked = P + "SoloStoryListPage/_scroll/_itemPrototype0/";
            // The list shows the highest quest first, so row 0 is the locked third quest and row 2
            // is the cleared first quest, with its badge.
            Assert.True(Active(locked + "_lock"));
            Assert.Equal("2", Shown(locked + "_lockText"));
            Assert.Equal("_sprites1", Sprite(P + "SoloStoryListPage/_scroll/_itemPrototype2/_badge"));
            Assert.False(Active(P + "SoloStoryListPage/_multiObj"));

            Game.Home(10);
            Cleared(1, 2, 3);
            Chapter(2);
            // The multi button is hidden until every story of the last chapter is cleared. With
            // quests 1 to 3 cleared it is hidden, and once quest 4 is also cleared it shows and
            // opens multi's top page.
            Assert.False(Active(P + "SoloStoryListPage/_multiObj"));
            Game.Home(10);
            Cleared(1, 2, 3, 4);
            Chapter(2);
            Game.Tap(P + "SoloStoryListPage/_multiObj/_multi");
            Game.Until(() => Active(P + "MultiTopPage"));
        }

        [Fact]
        public void AStoryStartsAfterItsDialogWithItsTokenInTheAdventureSceneAndAClearedOneReplaysWithoutIt()
        {
            Game.Home(10);
            Chapter(1);
            // Row 2 is quest 1, the lowest.
            Game.Tap(P + "SoloStoryListPage/_scroll/_itemPrototype2/_button");
            Game.Until(() => Active(D + "StoryDialog"));
            Assert.Equal("Quest 1", Shown(D + "StoryDialog/_title"));
            Game.Tap(D + "StoryDialog/_battleStart");
            Game.Until(() => SceneManager.GetActiveScene().name == "Adventure");
            // Starting the story gives the client a play token and records the quest and which
            // list to come back to.
            Assert.True(UserDataRepository.Instance.token > 0);
            Assert.Equal(1, UserDataRepository.Instance.playingQuest.QuestId);
            Assert.Equal(UserDataRepository.LastPage_Type.Story_Main, UserDataRepository.Instance.lastPageType);

            Game.Home(10);
            Cleared(1);
            Chapter(1);
            // A cleared quest's replay button goes straight to Adventure without the dialog, with
            // viewAdvMode and isCleared set.
            Game.Tap(P + "SoloStoryListPage/_scroll/_itemPrototype2/_advOnly");
            Game.Until(() => SceneManager.GetActiveScene().name == "Adventure");
            Assert.True(UserDataRepository.Instance.viewAdvMode);
            Assert.True(UserDataRepository.Instance.isCleared);

            Game.Home(10);
            Solo("_storyPartner");
            Game.Tap(P + "SoloPartnerStoryPage/_itemPrototype0/_button");
            Game.Tap(P + "SoloStoryListPage/_scroll/_itemPrototype1/_button");
            Game.Tap(D + "StoryDialog/_battleStart");
            Game.Until(() => SceneManager.GetActiveScene().name == "Adventure");
            // The server links the token of a partner story start to partner quest 1.
            Assert.Equal(1, Game.Server.Store.PartnerTokens[UserDataRepository.Instance.token]);
            Assert.Equal(UserDataRepository.LastPage_Type.Story_Partner, UserDataRepository.Instance.lastPageType);
        }

        [Fact]
        public void APartnerStoryPlaysItsScenariosAroundItsPartnerBattleWithItsArtAndIsCleared()
        {
            // Asset bundles are downloaded before Home loads so the dialog and battle show real
            // art. The wait below checks that the dialog's left sprite has loaded.
            Game.Home(10, before: () => Game.Run(AssetBundleManager.Instance.Download()));
            Solo("_storyPartner");
            Game.Tap(P + "SoloPartnerStoryPage/_itemPrototype0/_button");
            Game.Tap(P + "SoloStoryListPage/_scroll/_itemPrototype1/_button");
            Game.Until(() => Commands.Resolve(D + "StoryDialog/_leftC")?.GetComponent<Image>().sprite?.name == "user");
            Game.Tap(D + "StoryDialog/_battleStart");
            Game.Until(() => SceneManager.GetActiveScene().name == "Battle");
            // The scenario before the battle writes its line to the log. Logged finds it there,
            // and the closing scenario's line later.
            Assert.True(Logged("パートナーストーリー1、はじまり。"));
            BattleTests.Idle();
            Assert.Equal(BattleType.CPU_PARTNER_QUEST, BattleTests.Manager.BattleType);
            Assert.Equal("card_1", BattleTests.Cards.GetPlayerCard(1).transform.Find("_image").GetComponent<SpriteRenderer>().sprite.name);
            BattleTests.WinInTwoTurns();
            Game.Tap("PageUI/BattleResultStoryPage/_next");
            // After the win, the result page leads back to Home, and the server marks partner
            // quest 1 as state 2.
            Game.Until(() => SceneManager.GetActiveScene().name == "Home", 60);
            Assert.True(Logged("パートナーストーリー1、おわり。"));
            Assert.Equal(2, Server.PartnerQuestStates[1]);
        }

        [Fact]
        public void ANewPlayerWhoPlaysTheFirstTwoStoriesReachesLevel5AndOpensMulti()
        {
            Game.Home(10);
            // Home opens the story list of the last story played, as after a story.
            (UserDataRepository.Instance.lastPageType, UserDataRepository.Instance.storyLastId) = (UserDataRepository.LastPage_Type.Story_Main, 1);
            SceneManager.LoadScene("Home");
            foreach (var quest in new[] { 1, 2 })
            {
                // The list shows the last story first; after a story Home opens the list again.
                Game.Tap(P + "SoloStoryListPage/_scroll/_itemPrototype" + (3 - quest) + "/_button");
                Game.Tap(D + "StoryDialog/_battleStart");
                Game.Until(() => SceneManager.GetActiveScene().name == "Battle");
                BattleTests.Idle();
                BattleTests.WinInTwoTurns();
                // The level-up page takes a press for each level gained, then the story's page comes again.
                do Game.Tap("PageUI/BattleResultLevelupPage/_next");
                while (!Engine.RunUntil(() => Active("PageUI/BattleResultStoryPage/_next"), 2f));
                Game.Tap("PageUI/BattleResultStoryPage/_next");
                Game.Until(() => SceneManager.GetActiveScene().name == "Home", 60);
            }
            // After both stories the player holds 400 experience.
            Assert.Equal(400, Server.Common.Exp);
            // The second story's first play brings the appeal on the list.
            Game.Tap(D + "AppealDialog/_cancel");
            // The footer's home button leaves the list. Multi's page opening from Home shows that
            // multi is unlocked.
            Game.Tap("PageUICanvas/FooterParts/_home");
            Game.Tap(P + "HomePage/_multi");
            Game.Until(() => Active(P + "MultiTopPage"));
        }

        [Fact]
        public void ALockedStoryTakesNoTapOnEitherButton()
        {
            Game.Home(10);
            Chapter(1);
            // Row 1 is quest 2, which is locked while quest 1 isn't cleared.
            var locked = P + "SoloStoryListPage/_scroll/_itemPrototype1/";
            Game.Tap(locked + "_button");
            // Runs for a second, which gives any dialog time to open before the check that none
            // did.
            Engine.RunFor(1f);
            Assert.False(Active(D + "StoryDialog"));
            Game.Tap(locked + "_advOnly");
            Engine.RunFor(1f);
            Assert.False(Active(D + "StoryDialog"));
        }

        [Fact]
        public void ALessonShowsItsStateAndInfoAndStartsItsBattleWithItsTutorialKeyAndALockedOneIsRefused()
        {
            Game.Home(10);
            Game.Tap(P + "HomePage/_lesson");
            var row = P + "SoloLessonPage/_scroll/_itemPrototype";
            Game.Until(() => Active(row + "1"));
            // Lesson 1 is open and lesson 2 is locked. Going to a locked lesson brings a refusal
            // dialog and stays in Home.
            Assert.True(Active(row + "1/_lock"));
            Assert.False(Active(row + "0/_lock"));
            Game.Tap(row + "1/_go");
            Game.Until(() => Active(D + "SingleDialog"));
            Assert.EndsWith("このレッスンはまだ開始できません。", Shown(D + "SingleDialog/_content"));
            Game.Tap(D + "SingleDialog/_cancel");
            Game.Until(() => !Active(D + "SingleDialog"));
            Assert.Equal("Home", SceneManager.GetActiveScene().name);
            Game.Tap(row + "0/_info");
            Game.Until(() => Active(D + "LessonDialog"));
            Assert.Equal("Play a card and attack.", Shown(D + "LessonDialog/_content"));
            Game.Tap(D + "LessonDialog/_cancel");
            Game.Until(() => !Active(D + "LessonDialog"));
            Game.Tap(row + "0/_go");
            // The request to create the battle shows up in the log. Starting lesson 1 also sets
            // its tutorial key.
            Game.Until(() => Logged("battle/create/5/1"));
            Assert.Equal("lesson_001", UserDataRepository.Instance.tutorialKey);
        }

        [Fact]
        public void AnOpenedSecondLessonPlaysItsOwnTextsIntoItsBattle()
        {
            Game.Home(10);
            // Opens the second lesson on the server with status 1 before the list is loaded.
            Game.Server.Store.Lessons(Server)[1].Status = 1;
            Game.Tap(P + "HomePage/_lesson");
            Game.Tap(P + "SoloLessonPage/_scroll/_itemPrototype1/_go");
            Game.Until(() => SceneManager.GetActiveScene().name == "Battle");
            Game.Until(() => Active("PageUI/TutorialWindowPage/lessonTitle"));
            // Dump gives the window's object tree as text, which includes the lesson's title
            // object. Tapping the title shows the lesson's own text.
            Assert.Contains("title#1 \"Lesson 2\"", Commands.Dump("PageUI/TutorialWindowPage"));
            Game.Tap("PageUI/TutorialWindowPage/lessonTitleButton");
            Game.Until(() => Shown("PageUI/TutorialWindowPage/descriptionMain") == "lesson text 2");
            Game.Tap("PageUI/TutorialWindowPage/okButton");
            BattleTests.Idle();
            Assert.Equal(BattleType.CPU_JUN_LESSON, BattleTests.Manager.BattleType);
        }

        [Fact]
        public void AnAiBattleIsCreatedAtTheChosenDifficulty()
        {
            Game.Home(10);
            Solo("_aiBattle");
            Game.Tap(P + "SoloAiBattlePage/_hard");
            // The hard button sends the battle create request with these two values.
            Game.Until(() => Logged("battle/create/1/1"));
        }

        [Fact]
        public void APartnerAndCostumeChosenAreSavedAndShownOnHome()
        {
            Game.Home(10);
            Solo("_partner");
            var row = P + "SoloPartnerPage/_scroll/_itemPrototype";
            // The page opens on costumes. The second costume is locked, and the first row's frame
            // marks it as chosen.
            Game.Until(() => Active(row + "1"));
            Assert.Equal("Costume 2", Shown(row + "1/_name"));
            Assert.True(Active(row + "1/_lock"));
            Assert.Equal("_selected", Sprite(row + "0/_frame"));
            Game.Tap(P + "SoloPartnerPage/_partner");
            Game.Until(() => Shown(row + "1/_name") == "Partner 2");
            Game.Tap(row + "1/_button");
            // Choosing partner 2 switches back to the costume list. That list holds a single row,
            // costume 3.
            Game.Until(() => Shown(row + "0/_name") == "Costume 3" && !Active(row + "1"));
            Game.Tap(P + "SoloPartnerPage/_save");
            Game.Until(() => Active(P + "SoloTopPage"));
            // Saving writes the partner and costume to the server and returns to the solo menu.
            Assert.Equal((2, 3), (Server.Common.PartnerId, Server.Common.CostumeId));
            Game.Back();
            Game.Until(() => Active(P + "HomePage"));
            // Home's character then plays the chosen costume's animation state.
            Game.Until(() => L2DDraw.Instance.GetComponentInChildren<Animator>().GetCurrentAnimatorStateInfo(0).IsName("live2d_3"));
        }

        /// <summary>Drags the emote at PATH onto the set (deck) or the list, through the player's drag.</summary>
        private static void Drag(string path, bool toDeck)
        {
            var area = P + "SoloEmotePage/" + (toDeck ? "_deckArea" : "_listArea");
            // Commands.Drag returns a description of what was done, and the assertion checks it.
            // The short run then lets the drop take effect.
            Assert.Equal("dragged " + path + " to " + area, Commands.Drag(path, area));
            Engine.RunFor(0.5f);
        }

        /// <summary>
        /// Prefix of the set's slots; the slot index is appended.
        /// </summary>
        private const string Set0 = P + "SoloEmotePage/EmoteDeckArea/item";
        /// <summary>
        /// Prefix of the list's rows; the row index is appended.
        /// </summary>
        private const string List0 = P + "SoloEmotePage/EmoteListArea/_itemScroll/_elementPrototype";

        [Fact]
        public void TheEmoteSetTakesAnEmoteOutAndAnotherInPlaysItsVoiceAndIsSavedAndReadBack()
        {
            Game.Home(10);
            Solo("_emote");
            // Waiting for slot 6 means all seven slots are filled. Tapping a slot plays that
            // emote's voice.
            Game.Until(() => Active(Set0 + "6") && Active(List0 + "1"));
            Game.Tap(Set0 + "0/_button");
            Game.Until(() => Sound.SoundDevice.History.Contains("Voice:Emote/emote_voice_1"));

            Drag(Set0 + "0", toDeck: false);
            // Taking emote 1 out leaves six slots. Moving a list emote in fills the set again.
            Assert.False(Active(Set0 + "6"));
            Drag(List0 + "2", toDeck: true);
            Game.Tap(P + "SoloEmotePage/_save");
            Game.Until(() => Active(D + "SingleDialog"));
            Assert.Equal("エモート設定を保存しました", Shown(D + "SingleDialog/_content"));
            // The saved set holds emotes 2 to 7 and 9. Emote 1, taken out, and 8, never placed,
            // stay in slot 0 on the server.
            Assert.Equal(new[] { 2, 3, 4, 5, 6, 7, 9 }, UserDataRepository.Instance.emoteDeck);
            Assert.Equal(new[] { 1, 8 }, Server.Emotes.Where(e => e.Slot == 0).Select(e => e.EmoteId));
        }

        [Fact]
        public void TheEmoteSetTakesNoEighthAndIsNotSavedWithFewerThanSeven()
        {
            Game.Home(10);
            Solo("_emote");
            Game.Until(() => Active(Set0 + "6") && Active(List0 + "1"));
            Drag(List0 + "0", toDeck: true);
            // The set is full, so the drop is refused and the list keeps both rows.
            Assert.Equal(2, Find<SoloEmotePage>().emoteList.Count);

            Drag(Set0 + "0", toDeck: false);
            Game.Tap(P + "SoloEmotePage/_save");
            Game.Until(() => Active(D + "SingleDialog"));
            // With six emotes, saving fails with error 30001 and the server keeps all seven slots.
            Assert.Contains("30001", Shown(D + "SingleDialog/_content"));
            Assert.Equal(7, Server.Emotes.Count(e => e.Slot != 0));

            // A set of seven that repeats an emote is also refused with 30001. Game.Until waits on
            // the request without Game.Run.
            var six = ObservableClient.Post<DefaultResponse>("emote", new Dictionary<string, string> { { "emote_deck", "1,2,3,4,5,6,6" } });
            Game.Until(() => six.HasError);
            Assert.Contains("30001", six.Error.Message);
        }

        [Theory]
        [InlineData(false, 2)]
        [InlineData(true, 1)]
        public void AfterTheLastStoryOfAChapterTheListOpensOnTheNextChapterUnlessItWasAReplay(bool replay, int chapter)
        {
            // The callback runs before Home loads and sets the client as if the last story of
            // chapter 1 had just finished, first played or replayed.
            Game.Home(10, false, () =>
            {
                Cleared(1, 2, 3);
                UserDataRepository.Instance.lastPageType = UserDataRepository.LastPage_Type.Story_Main;
                UserDataRepository.Instance.storyLastId = 3;
                UserDataRepository.Instance.isCleared = replay;
            });
            Game.Until(() => Active(P + "SoloStoryListPage"));
            // The list opens on chapter 2 after a first clear and stays on chapter 1 after a
            // replay.
            Assert.All(UserDataRepository.Instance.displayingStoryQuests, q => Assert.Equal(chapter, q.ChapterId));
        }

        [Fact]
        public void TheTutorialWindowPagesItsTextsAndGoesOnToTheNextStoryOrTheLessons()
        {
            // With quest 1 cleared, Home opens the tutorial window. Its two pages are turned with
            // ok, and the last page has no ok button.
            Game.Home(7, false, () => Cleared(1));
            Game.Until(() => Active(P + "TutorialWindowPage"));
            Assert.Equal("Tutorial 1/2", Shown(P + "TutorialWindowPage/title"));
            Game.Tap(P + "TutorialWindowPage/okButton");
            Game.Until(() => Shown(P + "TutorialWindowPage/title") == "Tutorial 2/2");
            Assert.False(Active(P + "TutorialWindowPage/okButton"));
            // Sets quest 2 back to 0 so the next-story button starts it. That start also moves the
            // server's tutorial step to 10.
            Server.QuestStates[2] = 0;
            Game.Tap(P + "TutorialWindowPage/nextStoryButton");
            Game.Until(() => SceneManager.GetActiveScene().name == "Adventure");
            Assert.Equal(2, UserDataRepository.Instance.playingQuest.QuestId);
            Assert.Equal(10, Server.Common.Tutorial);

            Game.Home(7);
            Game.Tap(P + "TutorialWindowPage/okButton");
            // After the window shows again, the battle rule button opens the lesson list, and the
            // tutorial step still becomes 10.
            Game.Tap(P + "TutorialWindowPage/battleRuleButton");
            Game.Until(() => Active(P + "SoloLessonPage"));
            Assert.Equal(10, Server.Common.Tutorial);
        }

        [Fact]
        public void TheScenarioCommandOpensTheTutorialWindowByItsKeyAndGivesTheTapBack()
        {
            Game.Home(10);
            var engine = new GameObject("AdvEngine").AddComponent<Utage.AdvEngine>();
            // StringGridRow's constructor isn't public, so reflection builds a row with the
            // Command and Storage columns, naming the command and its lesson key.
            var row = (Utage.StringGridRow)System.Activator.CreateInstance(typeof(Utage.StringGridRow), BindingFlags.Instance | BindingFlags.NonPublic, null,
                new object[] { "test", 1, new Dictionary<string, int> { { "Command", 0 }, { "Storage", 1 } }, new[] { "TutorialWindowOpen", "lesson_001" } }, null);
            // The command opens the window for lesson_001, with a title that the player taps to
            // see the lesson.
            new AdvTutorialWindow(row).DoCommand(engine);
            Game.Until(() => Active(P + "TutorialWindowPage/lessonTitle"));
            Assert.Contains("title#1 \"Lesson 1\"", Commands.Dump(P + "TutorialWindowPage"));
            Game.Tap(P + "TutorialWindowPage/lessonTitleButton");
            Game.Until(() => Shown(P + "TutorialWindowPage/title") == "Lesson 1");
            Game.Tap(P + "TutorialWindowPage/okButton");
            // After ok, the engine's IsInputTrig turns true, which shows that the tap was passed
            // back to the scenario.
            Game.Until(() => engine.UiManager.IsInputTrig);
        }
    }
}
