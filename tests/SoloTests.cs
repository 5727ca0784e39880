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
        private static string Sprite(string path) => Commands.Resolve(path).GetComponent<Image>().sprite.name;
        private static GameServer.Player Server => Game.Server.Store.BySession(ObservableClient.headers["X-Session-Id"]);

        private static T Find<T>() where T : Component =>
            Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).SelectMany(t => t.GetComponentsInChildren<T>(true)).First();

        /// <summary>The list rows that the page's prefab holds: the row class on the scroll's prototype.</summary>
        private static void Rows<TPage, TRow>(string prototype = "_scroll/_itemPrototype") where TPage : Component where TRow : Component =>
            Find<TPage>().transform.Find(prototype).gameObject.AddComponent<TRow>();

        /// <summary>The solo menu's button, from Home.</summary>
        private static void Solo(string button)
        {
            Game.Tap(P + "HomePage/_solo");
            Game.Tap(P + "SoloTopPage/" + button + "/_button");
        }

        [Fact]
        public void TheSoloMenuOpensEachOfItsPagesAndItsBackLeavesIt()
        {
            Game.Home(10);
            Game.Tap(P + "HomePage/_solo");
            foreach (var (button, page) in new[] { ("_storyMain", "SoloMainStory"), ("_storyPartner", "SoloPartnerStory"), ("_lesson", "SoloLesson"),
                         ("_aiBattle", "SoloAiBattle"), ("_partner", "SoloPartner"), ("_emote", "SoloEmote") })
            {
                Game.Tap(P + "SoloTopPage/" + button + "/_button");
                Game.Until(() => Active(P + page + "Page") && !Active(P + "SoloTopPage"));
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
            Rows<SoloMainStoryPage, ChapterItem>();
            Rows<SoloStoryListPage, StoryItem>();
            Solo("_storyMain");
            Game.Tap(P + "SoloMainStoryPage/_scroll/_itemPrototype" + (chapter - 1) + "/_button");
            Game.Until(() => Active(P + "SoloStoryListPage/_scroll"));
        }

        private static void Cleared(params int[] quests)
        {
            foreach (var id in quests) Server.QuestStates[id] = 2;
        }

        [Fact]
        public void TheMainStoryShowsItsChaptersAndThePartnerStoryItsPartnersEachOpeningItsStoryList()
        {
            Game.Home(10);
            Chapter(2);
            Assert.Equal(new[] { 1, 2 }, UserDataRepository.Instance.displayingChapters.Select(c => c.Id));
            Assert.Equal("_sprites0", Sprite(P + "SoloMainStoryPage/_scroll/_itemPrototype0/_imageList"));
            Assert.Equal(new[] { 3 }, UserDataRepository.Instance.displayingStoryQuests.Select(q => q.QuestId));

            Game.Home(10);
            Rows<SoloStoryListPage, StoryItem>();
            Solo("_storyPartner");
            Game.Until(() => Active(P + "SoloPartnerStoryPage/_itemPrototype1"));
            Assert.Equal("Partner 2", Shown(P + "SoloPartnerStoryPage/_itemPrototype1/_name"));
            Game.Tap(P + "SoloPartnerStoryPage/_itemPrototype1/_button");
            Game.Until(() => Active(P + "SoloStoryListPage"));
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
            Assert.Single(UserDataRepository.Instance.decks);
            Game.Until(() => Active(D + "AppealDialog"));
            var locked = P + "SoloStoryListPage/_scroll/_itemPrototype0/";
            Assert.True(Active(locked + "_lock"));
            Assert.Equal("1", Shown(locked + "_lockText"));
            Assert.Equal("_sprites1", Sprite(P + "SoloStoryListPage/_scroll/_itemPrototype1/_badge"));
            Assert.False(Active(P + "SoloStoryListPage/_multiObj"));

            Game.Home(10);
            Cleared(1, 2);
            Chapter(2);
            Assert.False(Active(P + "SoloStoryListPage/_multiObj"));
            Game.Home(10);
            Cleared(1, 2, 3);
            Chapter(2);
            Assert.True(Active(P + "SoloStoryListPage/_multiObj"));
        }

        [Fact]
        public void AStoryStartsAfterItsDialogWithItsTokenInTheAdventureSceneAndAClearedOneReplaysWithoutIt()
        {
            Game.Home(10);
            Chapter(1);
            Game.Tap(P + "SoloStoryListPage/_scroll/_itemPrototype1/_button");
            Game.Until(() => Active(D + "StoryDialog"));
            Assert.Equal("Quest 1", Shown(D + "StoryDialog/_title"));
            Game.Tap(D + "StoryDialog/_battleStart");
            Game.Until(() => SceneManager.GetActiveScene().name == "Adventure");
            Assert.True(UserDataRepository.Instance.token > 0);
            Assert.Equal(1, UserDataRepository.Instance.playingQuest.QuestId);
            Assert.Equal(UserDataRepository.LastPage_Type.Story_Main, UserDataRepository.Instance.lastPageType);

            Game.Home(10);
            Cleared(1);
            Chapter(1);
            Game.Tap(P + "SoloStoryListPage/_scroll/_itemPrototype1/_advOnly");
            Game.Until(() => SceneManager.GetActiveScene().name == "Adventure");
            Assert.True(UserDataRepository.Instance.viewAdvMode);
            Assert.True(UserDataRepository.Instance.isCleared);

            Game.Home(10);
            Rows<SoloStoryListPage, StoryItem>();
            Solo("_storyPartner");
            Game.Tap(P + "SoloPartnerStoryPage/_itemPrototype0/_button");
            Game.Tap(P + "SoloStoryListPage/_scroll/_itemPrototype1/_button");
            Game.Tap(D + "StoryDialog/_battleStart");
            Game.Until(() => SceneManager.GetActiveScene().name == "Adventure");
            Assert.Equal(1, Game.Server.Store.PartnerTokens[UserDataRepository.Instance.token]);
            Assert.Equal(UserDataRepository.LastPage_Type.Story_Partner, UserDataRepository.Instance.lastPageType);
        }

        [Fact]
        public void ALockedStoryTakesNoTapAndTheServerRefusesItThroughTheReplayButton()
        {
            Game.Home(10);
            Chapter(1);
            var locked = P + "SoloStoryListPage/_scroll/_itemPrototype0/";
            Game.Tap(locked + "_button");
            Engine.RunFor(1f);
            Assert.False(Active(D + "StoryDialog"));
            Game.Tap(locked + "_advOnly");
            Game.Tap(D + "StoryDialog/_battleStart");
            Game.Until(() => Active(D + "SingleDialog"));
            Assert.Contains("このクエストは開始できません。", Shown(D + "SingleDialog/_content"));
            Assert.Equal("Home", SceneManager.GetActiveScene().name);
        }
    }
}
