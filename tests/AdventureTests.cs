/*
 * Drives the Adventure scene end to end against the player records that Game.Server's store keeps
 * for the session. Each test logs in and starts a story quest the way the story list does. It then
 * waits on scene names, sound history and on-screen text until the story reaches Battle, Home or
 * EndAdventure. Progress goes to story/progress/{token}/{step}: these tests use step 2 for a lost
 * battle, 3 for a won one and 4 for a story cleared without a battle. Quest states in that record
 * go from absent (not open) to 0 (open), 1 (started) and 2 (cleared).
 */
using System.Collections.Generic;
using System.Linq;
using Assets;
using Player;
using Sound;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utage;
using Xunit;

namespace Tests
{
    /// <summary>The Adventure scene: the story player, its custom commands and the story progress it reports.</summary>
    public class AdventureTests
    {
        /// <summary>
        /// Reads the server-side player record for the session id the client sends in its headers,
        /// so assertions check what the server stored rather than the client's copies.
        /// </summary>
        private static GameServer.Player Server => Game.Server.Store.BySession(ObservableClient.headers["X-Session-Id"]);
        private static string Scene => SceneManager.GetActiveScene().name;
        /// <summary>
        /// The ?. only covers a path that resolves to nothing, which keeps Until conditions waiting
        /// instead of throwing while an object is not yet shown.
        /// </summary>
        private static string Shown(string path) => Commands.Resolve(path)?.GetComponent<Text>().text;

        /// <summary>Starts a main quest and loads the Adventure scene, as the story list does.</summary>
        private static void PlayQuest(int questId, bool badToken = false)
        {
            // Each request depends on the one before. The quest list supplies the record stored as
            // the current quest, and the start response supplies the token that later progress
            // reports carry.
            Game.Run(MasterDataRepository.Instance.MasterDataLoadAll());
            var quests = ObservableClient.Get<QuestResponse>("story/main");
            Game.Run(quests);
            // First throws if the list holds no quest with this id, so the quest must already be
            // open on the server.
            UserDataRepository.Instance.SetQuestData(quests.Result.Quests.First(q => q.QuestId == questId));
            var start = ObservableClient.Get<QuestStartResponse>("story/start/main/" + questId);
            Game.Run(start);
            // A bad token stores 0 in place of the server's token, and the server then refuses the
            // story's progress.
            UserDataRepository.Instance.token = badToken ? 0 : start.Result.Quests.Token;
            SceneManager.LoadScene("Adventure");
            // LoadScene only takes effect on a later frame, so the helper waits for the active
            // scene name to change.
            Game.Until(() => Scene == "Adventure");
        }

        [Fact]
        public void TheFirstStoryPlaysFromTheNameEntryToItsBattleAndItsEndToHome()
        {
            Game.Login();
            LoginTests.StartTitleStep("OnNameChangeTask");
            // The input dialog appears only after the title step runs, so the test waits for it
            // before typing the name.
            Game.Until(() => Commands.Resolve("DialogUI/InputDialog/_input") != null);
            Commands.Text("DialogUI/InputDialog/_input", "ミナト");
            Game.Tap("DialogUI/InputDialog/_submit");
            Game.Until(() => Scene == "Adventure");

            // These waits run in sequence, so together they also check the order of events: cue
            // sheet, story title, first voice, partner introduction, tutorial window, then the
            // battle.
            Game.Until(() => CRISoundPlayer.Instance.cueSheets.Contains("ADV_01"));
            Game.Until(() => Shown("AdvStoryFrame/storyName") == "第1話　はじまりの日");
            Game.Until(() => SoundDevice.Playing.GetValueOrDefault("Voice") == "ADV_01/adv01_001");
            Game.Until(() => Shown("AdvCharaAppearance/text") == "ミナトの相棒");
            Assert.Equal("story_chara_03_1", Commands.Resolve("AdvCharaAppearance/charaImage").GetComponent<RawImage>().texture.name);
            Game.Until(() => Shown("PageUI/TutorialWindowPage/title") == "ストーリー");
            Game.Until(() => Scene == "Battle");

            // History keeps every sound started, in order. Voice entries are filtered out so the
            // last three entries are the music and effect changes that close the story.
            Assert.Equal(new[] { "BGM:BuiltIn/BGM_05", "SE:BuiltIn/SE_20", "BGM:BuiltIn/BGM_10" }, SoundDevice.History.Where(h => !h.StartsWith("Voice")).TakeLast(3));
            Assert.Equal("BGM_10", UserDataRepository.Instance.AdvPlayingBgm);
            Assert.DoesNotContain("ADV_01", CRISoundPlayer.Instance.cueSheets);
            // StoryBattles maps a battle id to the quest whose story started it: 1 here, and 4
            // when quest 4 is played in the next test.
            Assert.Equal(1, Server.StoryBattles[UserDataRepository.Instance.battleId]);
            Assert.True(UserDataRepository.Instance.mustPlayEndAdv);

            // The battle is won: its result reports step 3, raises the tutorial and goes back to the story.
            Game.Run(ObservableClient.Get<StoryBattleResultResponse>($"story/progress/{UserDataRepository.Instance.token}/3"));
            // The client's tutorial stage is set directly. The scene is then reloaded with
            // mustPlayEndAdv still set, so it plays the end scenario (voice 004) and leaves for
            // Home.
            UserDataRepository.Instance.common.Tutorial = 3;
            SceneManager.LoadScene("Adventure");
            Game.Until(() => Scene == "Home");
            Assert.Contains("Voice:ADV_01/adv01_004", SoundDevice.History);
            // The server's tutorial stage changes only after Home is reached, so it is waited for
            // rather than asserted at once.
            Game.Until(() => Server.Common.Tutorial == 4);
            // Quest 1 is cleared (2) and quest 2 is now open (0).
            Assert.Equal((2, 0), (Server.QuestStates[1], Server.QuestStates[2]));
            Assert.Equal(1000, Server.Currencies.Single(c => c.Type == 4).Num);
        }

        [Fact]
        public void AStoryWithoutABattleIsReadToHomeAndClearedWithItsRewardOnceAndTheNextPlaysToItsBattle()
        {
            Game.Login(10);
            // Quest 3 is opened by hand (state 0) so it can be started.
            Server.QuestStates[3] = 0;
            PlayQuest(3);
            Game.Until(() => SoundDevice.History.Contains("SE:BuiltIn/SE_AMB_01"));
            Assert.Equal("BuiltIn/BGM_06", SoundDevice.Playing["BGM"]);
            Game.Until(() => Scene == "Home");
            // Leaving for Home stops both the ambient effect and the music.
            Assert.False(SoundDevice.Playing.ContainsKey("SE") || SoundDevice.Playing.ContainsKey("BGM"));
            Assert.Equal(2, Server.QuestStates[3]);
            Assert.Equal((50, 500), (Server.Common.Exp, Server.Currencies.Single(c => c.Type == 4).Num));

            // Reporting step 4 again with the same token gives an empty clear reward and leaves
            // exp and currency unchanged: a clear pays out once.
            var again = ObservableClient.Get<StoryBattleResultResponse>($"story/progress/{UserDataRepository.Instance.token}/4");
            Game.Run(again);
            Assert.Empty(again.Result.BattleResult.Result.ClearReward);
            Assert.Equal((50, 500), (Server.Common.Exp, Server.Currencies.Single(c => c.Type == 4).Num));

            // Its clear opens quest 4 (chapter 2), which plays its story to its battle.
            PlayQuest(4);
            Game.Until(() => SoundDevice.History.Contains("BGM:BuiltIn/BGM_05") && Scene == "Battle");
            Assert.Equal(4, Server.StoryBattles[UserDataRepository.Instance.battleId]);
        }

        [Fact]
        public void TheSkipButtonRunsTheStoryToItsBattleAndALostBattleClearsNothing()
        {
            Game.Login(10);
            PlayQuest(1);
            Game.Until(() => SoundDevice.Playing.GetValueOrDefault("Voice") == "ADV_01/adv01_001");
            Game.Tap("AdventureScene/_skip");
            // Unskipped, each line holds the story for two seconds (120 frames).
            Engine.RunFrames(10);
            // Ten frames after the skip the third voice has already started. Unskipped, that would
            // take 240 frames: two lines of 120 frames each.
            Assert.Contains("Voice:ADV_01/adv01_003", SoundDevice.History);
            Game.Until(() => Scene == "Battle");
            // Reaching the battle leaves quest 1 started (1), not cleared.
            Assert.Equal(1, Server.QuestStates[1]);

            var lost = ObservableClient.Get<StoryBattleResultResponse>($"story/progress/{UserDataRepository.Instance.token}/2");
            Game.Run(lost);
            Assert.Equal(UserDataRepository.Instance.battleId, lost.Result.BattleResult.BattleId);
            Assert.Empty(lost.Result.BattleResult.Result.ClearReward);
            // A loss keeps the state at 1, gives no exp, and does not open quest 2.
            Assert.Equal((1, 0), (Server.QuestStates[1], Server.Common.Exp));
            Assert.False(Server.QuestStates.ContainsKey(2));
        }

        [Fact]
        public void ReplayingAClearedStoryPlaysItsEndInTheEndAdventureSceneAndReportsNothing()
        {
            Game.Login(10);
            // Quest 1 is already cleared, and viewAdvMode marks this start as a replay.
            Server.QuestStates[1] = 2;
            UserDataRepository.Instance.viewAdvMode = true;
            PlayQuest(1);
            Game.Until(() => Scene == "EndAdventure");
            Game.Until(() => Scene == "Home");
            Assert.Contains("Voice:ADV_01/adv01_004", SoundDevice.History);
            // A replay never creates a story battle on the server.
            Assert.Empty(Server.StoryBattles);
        }

        [Fact]
        public void AWrongTokenShowsTheServersErrorAndGoesHomeWithoutProgress()
        {
            Game.Login(10);
            PlayQuest(1, badToken: true);
            Game.Until(() => Commands.Resolve("DialogUI/SingleDialog") != null);
            Assert.Contains("ストーリーの情報が正しくありません。", Shown("DialogUI/SingleDialog/_content"));
            Game.Tap("DialogUI/SingleDialog/_cancel");
            Game.Until(() => Scene == "Home");
            // The refused token leaves no quest state and no story battle behind.
            Assert.Empty(Server.QuestStates);
            Assert.Empty(Server.StoryBattles);
        }

        [Fact]
        public void APartnerStorysProgressClearsThePartnerQuestAndOpensItsNextLeavingTheMainStory()
        {
            Game.Login(10);
            var start = ObservableClient.Get<QuestStartResponse>("story/start/partner/1");
            Game.Run(start);
            // The progress uses the partner quest's own token with step 4, the story-cleared step.
            Game.Run(ObservableClient.Get<StoryBattleResultResponse>($"story/progress/{start.Result.Quests.Token}/4"));
            var partner = ObservableClient.Get<PartnerQuestResponse>("story/partner?embed=partners");
            Game.Run(partner);
            // Ordering by id makes the check independent of response order: partner quest 1
            // cleared (2), partner quest 2 opened (0).
            Assert.Equal(new[] { 2, 0 }, partner.Result.PartnerQuests.Where(q => q.QuestId <= 2).OrderBy(q => q.QuestId).Select(q => q.State));
            // The partner clear touches no main-story quest state.
            Assert.Empty(Server.QuestStates);
        }
    }
}
