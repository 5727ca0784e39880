/*
 * Tests the multi battle menus and matches reached from Home, mixing taps on the UI with direct
 * edits to the server-side account that Me returns. OpenTop and OpenRank load Home after arranging
 * the account's experience, schedule and lottery, then open the multi top or the rank match page.
 * RankMatched and Invited add a second PhotonPeer with its own account from the same store. That
 * peer speaks the room protocol of RPC strings, so a test can match, battle and read what the game
 * sent. Requests counts the GET lines the store has logged, which lets a test prove that an API
 * call went out exactly once.
 */
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>Multi battles: the multi top, rank match, room and friend matches, rewards, events and results, from the Home page.</summary>
    public class MultiTests
    {
        /// <summary>
        /// Pages live under PageUICanvas/PageUI and dialogs under DialogUICanvas/PageUI; each
        /// prefix ends in a slash so child names can be appended directly.
        /// </summary>
        private const string Pages = "PageUICanvas/PageUI/", Dialogs = "DialogUICanvas/PageUI/", Top = Pages + "MultiTopPage/";

        private static bool Active(string path) => Commands.Resolve(path) != null;
        /// <summary>
        /// Null when the path does not resolve; throws if the object carries no Text.
        /// </summary>
        private static string Shown(string path) => Commands.Resolve(path)?.GetComponent<Text>().text;

        /// <summary>The logged-in player as the server stand-in keeps them.</summary>
        internal static GameServer.Player Me => Game.Server.Store.BySession(ObservableClient.headers["X-Session-Id"]);

        /// <summary>Loads Home at this player level's experience and taps the multi button.</summary>
        private static void OpenTop(int exp = 400)
        {
            // Experience is set on the server account and on the local copy together, so level
            // checks agree on both sides.
            Game.Home(before: () => Me.Common.Exp = UserDataRepository.Instance.common.Exp = exp);
            Game.Tap(Pages + "HomePage/_multi");
            // Below 400 experience the top never opens, so the wait ends once the UI settles; at
            // 400 or more it also needs the top to be active.
            Game.Until(() => (exp < 400 || Active(Top)) && !UIManager.Instance.isUIChangingOrGuarding);
        }

        [Fact]
        public void TheMultiButtonOpensTheMultiTopFromLevel5WithTheRankPeriodAndTheFirstEventAndItsReplayPage()
        {
            // 399 is one below the experience OpenTop uses by default; the multi button shows a
            // SingleDialog instead of the top, and Back closes it.
            OpenTop(399);
            Game.Until(() => Active(Dialogs + "SingleDialog"));
            Assert.False(Active(Top));
            Game.Back();

            OpenTop();
            Assert.True(Active(Top));
            Assert.Equal("1/01 00:00 ~ 12/31 23:59", Shown(Top + "_span"));
            Assert.Equal("イベント開催中!\n<size=21>10/31まで</size>", Shown(Top + "_eventSpan"));
            // The schedule's event ids must come in order, 101 then 501.
            Assert.Equal(new[] { 101, 501 }, UserDataRepository.Instance.multiBattleHomeModel.Schedule.Select(s => s.EventId));
            Game.Tap(Top + "_replay/_button");
            Game.Until(() => Active(Pages + "MultiReplayPage") && !UIManager.Instance.isUIChangingOrGuarding);
            Game.Back();
            Game.Until(() => Active(Top) && !Active(Pages + "MultiReplayPage"));
        }
    
        [Fact]
        public void ARankMatchWhosePeriodEndedShowsTheDialogAndTheTopRedrawsWithoutItsPeriod()
        {
            OpenTop();
            // The rank entry's end date is changed on the server after the top was drawn, so only
            // the next tap meets the ended period.
            Me.MultiSchedule.Single(s => s.EventType == 1).EndDate = "2026/01/02 00:00:00";
            Game.Tap(Top + "_rank/_button");
            Game.Until(() => Shown(Dialogs + "SingleDialog/_content") == "開催期間が終了しました。");
            Game.Tap(Dialogs + "SingleDialog/_cancel");
            // Cancelling redraws the top without its span label, and the rank page never opened.
            Game.Until(() => !Active(Top + "_span"));
            Assert.True(Active(Top) && !Active(Pages + "MultiRankMatchPage"));
        }
    
        /// <summary>Opens the rank match page from the top with the rank match and the events of this type (their period running) on the schedule and this lottery.</summary>
        internal static void OpenRank(int aiId, int eventType = 1)
        {
            // Runs before Home appears. With eventType 5, schedule entries of types 1 and 5 stay
            // and every other type is removed; with the default of 1, only rank entries stay. Each
            // kept entry gets a far end date so no period check fails.
            Game.Home(before: () =>
            {
                Me.Common.Exp = UserDataRepository.Instance.common.Exp = 400;
                Game.Server.Store.MultiHome(Me);
                Me.MultiSchedule.RemoveAll(s => s.EventType != 1 && s.EventType != eventType);
                Me.MultiSchedule.ForEach(s => s.EndDate = "2099/12/31 23:59:59");
                // The tests below use 0 to send the player to the queue and a non-zero id such as
                // 101 to play a CPU battle.
                Me.LotteryAiId = aiId;
            });
            Game.Tap(Pages + "HomePage/_multi");
            Game.Tap(Top + "_rank/_button");
            Game.Until(() => Active(Pages + "MultiRankMatchPage") && !UIManager.Instance.isUIChangingOrGuarding);
        }

        /// <summary>
        /// This is a prefix match, so a path also counts longer paths that begin with it: the
        /// battle_result path below also matches the same path followed by /1.
        /// </summary>
        private static int Requests(string path) => Game.Server.Store.Requests.Count(r => r.StartsWith("GET /api/" + path));

        [Fact]
        public void ARankMatchWhosePeriodEndsBeforeItsResultGoesBackToTheTitleWithTheServersMessage()
        {
            OpenRank(3);
            Game.Tap(Pages + "MultiRankMatchPage/_start");
            Game.Until(() => SceneManager.GetActiveScene().name == "Battle");
            // The period is ended only after the Battle scene has loaded, so the start succeeds
            // and it is the result call that meets the ended period.
            Me.MultiSchedule.Single(s => s.EventType == 1).EndDate = "2026/01/02 00:00:00";
            BattleTests.Idle();
            BattleTests.WinInTwoTurns();
            // The null-conditional keeps the condition false while no dialog exists; the message
            // only has to end with the period-ended text.
            Game.Until(() => Shown("DialogUI/SingleDialog/_content")?.EndsWith("開催期間が終了しました。") == true, 60);
            Game.Tap("DialogUI/SingleDialog/_cancel");
            Game.Until(() => SceneManager.GetActiveScene().name == "Title");
        }

        [Fact]
        public void ARankMatchStartWithAnAiIdPlaysTheRankedCpuBattleInTheBattleScene()
        {
            OpenRank(101);
            Game.Tap(Pages + "MultiRankMatchPage/_start");
            Game.Until(() => SceneManager.GetActiveScene().name == "Battle");
            // The pending result is written as event id, slash, battle id before the battle
            // begins, so an unfinished battle can be reported later, as the pending-result test
            // relies on.
            Assert.Equal("101/" + UserDataRepository.Instance.battleId, PlayerPrefs.GetString("prefix_playerprefs_battle_result"));
            Assert.Equal(1, PlayerPrefs.GetInt("EventType"));
            Assert.True(UserDataRepository.Instance.isRankMatchCPU && UserDataRepository.Instance.isBattleResult);
        }

        [Fact]
        public void ARankMatchWithoutAnAiWaitsInTheQueueTimesOutAndRetriesWithoutASecondLottery()
        {
            OpenRank(0);
            // The count is taken before the start, so the later check shows one lottery request
            // covering both tries.
            var lotteries = Requests("multibattle/lottely/101");
            Game.Tap(Pages + "MultiRankMatchPage/_start");
            Game.Until(() => Active(Dialogs + "MultiMatchingDialog"));
            Game.Until(() => Active(Dialogs + "MultiTimeoutDialog"), 120);
            Game.Tap(Dialogs + "MultiTimeoutDialog/_reChallenge");
            Game.Until(() => Active(Dialogs + "MultiMatchingDialog") && !Active(Dialogs + "MultiTimeoutDialog"));
            Game.Until(() => Active(Dialogs + "MultiTimeoutDialog"), 120);
            // Only one lottery more than before: the re-challenge joins the queue again without
            // drawing again.
            Assert.Equal(lotteries + 1, Requests("multibattle/lottely/101"));
            Game.Tap(Dialogs + "MultiTimeoutDialog/_cancel");
            Game.Until(() => !Active(Dialogs + "MultiTimeoutDialog"));
            Assert.True(Active(Pages + "MultiRankMatchPage"));
        }
    
        /// <summary>A second player (another device, driven here) and its account on the server.</summary>
        private static (PhotonPeer, GameServer.Player) Other()
        {
            var store = Game.Server.Store;
            // A new account is logged in and looked up by the session its login returned, so the
            // pair is the second device and the server's record of it.
            return (new PhotonPeer(), store.BySession(store.Login(store.NewPlayer("")).Auth.SessionId));
        }

        /// <summary>
        /// Others means the peer does not hear its own message while the player's client does;
        /// Heard needs the first argument to equal the text exactly, and casts it to string.
        /// </summary>
        private static void Say(PhotonPeer peer, string text, PhotonTargets target = PhotonTargets.Others) => peer.RPC("MessageRPC", target, text);
        private static bool Heard(PhotonPeer peer, string text) => peer.Received.Any(r => (string)r.Args[0] == text);

        /// <summary>
        /// Starts the rank match queue; the other player joins the room the player opened and speaks as its client does:
        /// its costume and Prepare on joining, Start once readied. Runs until the Battle scene is loaded.
        /// </summary>
        private static (PhotonPeer, GameServer.Player) RankMatched()
        {
            OpenRank(0);
            var (peer, other) = Other();
            Game.Tap(Pages + "MultiRankMatchPage/_start");
            // A player count of one means the player has opened the queue room and sits alone in
            // it, ready for the peer to join.
            Game.Until(() => PhotonNetwork.room?.PlayerCount == 1 && !UIManager.Instance.isUIChangingOrGuarding);
            Assert.True(peer.Join(PhotonNetwork.room.Name));
            // The player's first reply to these is its Ready message, which the next test reads as
            // Received[0].
            Say(peer, $"CostumePath_{other.Common.LeaderCardId}_Costume/2");
            Say(peer, "Prepare");
            Game.Until(() => peer.Received.Count > 0 && Active(Dialogs + "MultiMatchingDialog/_enemyInfo"));
            // Start carries the peer's own player id and is sent only after the enemy info shows
            // that the player knows its opponent.
            Say(peer, "Start_" + other.Common.PlayerId, PhotonTargets.All);
            Game.Until(() => SceneManager.GetActiveScene().name == "Battle");
            return (peer, other);
        }

        [Fact]
        public void ThePlayerWhoJoinsTheRankQueueRoomIsReadiedAndTheBattleTheMasterCreatesForBothIsLoadedWithItsPendingResult()
        {
            var (peer, other) = RankMatched();
            var common = UserDataRepository.Instance.common;
            var battle = UserDataRepository.Instance.battleId;
            // Ready is the player id, partner id, leader card id and costume path, joined by
            // underscores.
            Assert.Equal($"Ready_{common.PlayerId}_{common.PartnerId}_{common.LeaderCardId}_{common.GetCostumePath()}", (string)peer.Received[0].Args[0]);
            // As master of the room it opened, the player announces the battle id and closes the
            // room.
            Assert.True(Heard(peer, "SceneChange_" + battle) && !PhotonNetwork.room.IsOpen);
            Assert.Equal(other.Common.PlayerId, UserDataRepository.Instance.battleEnemyPid);
            Assert.Equal("101/" + battle, PlayerPrefs.GetString("prefix_playerprefs_battle_result"));
            // The battle is read from the other account's side: it must be a rank match with the
            // player moving first.
            var b = Game.Server.Store.Battle(other, battle).battle.current;
            Assert.Equal((BattleType.MATCH_RANK, long.Parse(common.PlayerId)), (b.common.BattleType, b.common.firstUserId));
        }

        [Fact]
        public void InARankMatchBattleEmotesPingsAndTheOpponentsTurnReachTheOtherSide()
        {
            var (peer, other) = RankMatched();
            BattleTests.Idle();
            var manager = BattleTests.Manager.transform;
            // Each of the set's seven emotes is sent once the last one has played.
            for (int i = 0; i < 7; i++)
            {
                // Each pick waits for the previous emote to finish and the dialog to close; i is
                // captured, but every wait ends within its own pass, so the current index is the
                // one read.
                Game.Until(() => !manager.Find("playerEmote").gameObject.activeSelf && !Active("DialogUI/BattleEmoteDialog"));
                BattleTests.Touch(Battle.BattleButton.Get("emoteButton"));
                Game.Until(() => Active("DialogUI/BattleEmoteDialog"));
                // Slot i is heard as EmotePlay_ followed by i+1, so slot 0 sends EmotePlay_1.
                Game.Tap("DialogUI/BattleEmoteDialog/m_Frame/m_SelectObjTBL" + i + "/EmoteBtn");
                Game.Until(() => Heard(peer, "EmotePlay_" + (i + 1)) && manager.Find("playerEmote").gameObject.activeSelf);
            }
            // The opponent's emotes show once the settings page's switch is on; the page closes over the battle.
            Say(peer, "EmotePlay_3");
            // With the setting off, the opponent's emote leaves enemyEmote hidden even after a
            // second.
            Engine.RunFor(1);
            Assert.False(manager.Find("enemyEmote").gameObject.activeSelf);
            BattleTests.Touch(Battle.BattleButton.Get("btn_menu"));
            Game.Tap("DialogUI/BattleMenuDialog/_settings");
            Game.Tap("PageUI/MenuSettingPage/_emote/_on");
            Game.Tap("PageUI/MenuSettingPage/_close");
            Game.Until(() => !Active("PageUI/MenuSettingPage"));
            // Turning the switch on saves 1 under the emote preference.
            Assert.Equal(1, PlayerPrefs.GetInt("prefix_playerprefs_emote"));
            Say(peer, "EmotePlay_3");
            Game.Until(() => manager.Find("enemyEmote").gameObject.activeSelf);

            // The game answers the peer's ping with a pong, then sends its own ping within 12.
            Say(peer, "HandshakePing");
            Game.Until(() => Heard(peer, "HandshakePong"));
            Game.Until(() => Heard(peer, "HandshakePing"), 12);

            // The player ends its turn and the peer acknowledges. The server records the other
            // account ending its turn, and the peer pings; once the game has answered, the battle
            // is on turn 3.
            BattleTests.Touch(Object.FindObjectOfType<Battle.TurnEndButton>());
            Game.Until(() => Heard(peer, "TurnEndPing"));
            Say(peer, "TurnEndPong");
            var store = Game.Server.Store;
            store.Battle(other, UserDataRepository.Instance.battleId, b => b.TurnEnd(b.Of(other.UserId)));
            Say(peer, "TurnEndPing");
            Game.Until(() => Heard(peer, "TurnEndPong"));
            BattleTests.Idle();
            Assert.Equal(3, BattleTests.Manager.CurrentTurn);
        }

        [Fact]
        public void APlayerWhoseConnectionDropsInAMultiBattleIsToldOfTheLossAndHomeReportsTheBattle()
        {
            RankMatched();
            BattleTests.Idle();
            var battle = UserDataRepository.Instance.battleId;
            PhotonNetwork.Disconnect();
            // Dropping the connection must bring up the disconnect-loss message within 10.
            Game.Until(() => BattleTests.Message == "この端末の通信が切断したため\nバトルに敗北しました。", 10);
            Game.Tap("DialogUI/BattleSingleDialog/_ok");
            // Back on Home, the pending result is sent exactly once.
            Game.Until(() => SceneManager.GetActiveScene().name == "Home" && Requests("multibattle/rankmatch/battle_result/101/" + battle) == 1);
        }

        [Fact]
        public void TheRankQueueJoinsARankedRoomOfANearTierAndPassesAFarOne()
        {
            OpenRank(0);
            PhotonPeer Ranked(int tier)
            {
                var (peer, _) = Other();
                // Both rooms are ranked and have two seats, so only the tier tells them apart.
                peer.Open("tier" + tier, new RoomOptions { MaxPlayers = 2, CustomRoomProperties = new ExitGames.Client.Photon.Hashtable { { "match_type", "ranked" }, { "tier", tier } } });
                return peer;
            }
            // The far room, tier 9, is opened before the near room, tier 2, so being opened first
            // does not win it the player.
            var (far, near) = (Ranked(9), Ranked(2));
            Game.Tap(Pages + "MultiRankMatchPage/_start");
            Game.Until(() => Heard(near, "Prepare"));
            // The player must sit in near's room as a non-master, and far must have heard nothing.
            Assert.True(PhotonNetwork.room == near.Room && !PhotonNetwork.isMasterClient && far.Received.Count == 0);
            far.Leave();
            near.Leave();
        }

        [Fact]
        public void AnOpponentWhoseTurnRunsOutLosesByTimeoutTheWinIsCountedAndTheOpponentCanBeFollowed()
        {
            var (peer, other) = RankMatched();
            BattleTests.Idle();
            var battle = UserDataRepository.Instance.battleId;
            BattleTests.Touch(Object.FindObjectOfType<Battle.TurnEndButton>());
            Game.Until(() => Heard(peer, "TurnEndPing"));
            // The other device is silent; the server's clock is real time, so its turn is dated back by the thinking time.
            Game.Server.Store.Battle(other, battle, b => { b.TurnStarted = b.TurnStarted.AddSeconds(-GameServer.Store.ThinkingTime); return null; });
            // With the other turn dated back, the game must declare the timeout win within 80.
            Game.Until(() => BattleTests.Message == "対戦相手の通信が切断されたことにより勝利しました。", 80);
            Game.Tap("DialogUI/BattleSingleDialog/_ok");
            Game.Until(() => Requests("multibattle/rankmatch/battle_result/101/" + battle) == 1);
            // One win leaves exactly RankWinPoint on the account.
            Assert.Equal(GameServer.Store.RankWinPoint, Me.RankMatch.Point);
            // The first win reaches the 30pt reward: the result shows it and the player holds it.
            Game.Until(() => Shown("PageUI/BattleResultRankmatchPage/rewardName") == "Stone　×10");
            Assert.Equal(10, Me.Currencies.Single(c => c.Type == 1).Num);
            Game.Tap("PageUI/BattleResultRankmatchPage/_next");
            Game.Tap("PageUI/BattleResultMultiPage/_next");
            Game.Until(() => Shown("PageUI/BattleResultCampaignPage/rewardText") == "ゴールド　×100");
            // The campaign page must show 2 receipts left after this one.
            Assert.Equal("残り　<color=#FFFF00>2回</color>", Shown("PageUI/BattleResultCampaignPage/receiveNum"));
            Game.Tap("PageUI/BattleResultCampaignPage/_next");
            Game.Tap("PageUI/BattleResultFollowFriendPage/_follow");
            Game.Until(() => SceneManager.GetActiveScene().name == "Home", 60);
            // Tapping follow on the last result page adds the other account to the player's
            // follows.
            Assert.Contains(other, Me.Follows);
        }

        [Fact]
        public void TheRoomMatchAsksForAnIdCopiesAndSharesItAndWaitsInTheRoomOfThatIdOpenedAgainWhenNobodyComes()
        {
            OpenTop();
            Game.Tap(Top + "_room/_button");
            const string room = Pages + "MultiRoomPage/";
            Game.Until(() => Active(room + "_roomContent") && !UIManager.Instance.isUIChangingOrGuarding);
            Game.Tap(room + "_start");
            // Starting without a room id brings up the missing-id dialog instead of matching.
            Game.Until(() => Shown(Dialogs + "SingleDialog/_content") == "ルームIDが入力されていません。");
            Game.Tap(Dialogs + "SingleDialog/_cancel");
            Commands.Text(room + "_roomId", "4321");
            Game.Tap(room + "_copy");
            // Copy puts the entered id on the clipboard, and the share button opens a message URL
            // whose text contains it.
            Assert.Equal("4321", UniClipboard.text);
            Game.Tap(room + "_line");
            Assert.Matches("^http://line.me/R/msg/text/\\?.*4321", Application.openedURLs.Last());
            Game.Tap(room + "_start");
            // Only the start of the room name is checked: it must begin with the id.
            Game.Until(() => Active(Dialogs + "MultiMatchingDialog") && PhotonNetwork.room?.Name.StartsWith("4321") == true);
            // Nobody comes within 30 to 90 seconds: the page leaves the room and opens another of that id.
            var first = PhotonNetwork.room;
            // Waits up to 100 for a room that is a different object from the first but has the
            // same prefix.
            Game.Until(() => PhotonNetwork.room != null && PhotonNetwork.room != first && PhotonNetwork.room.Name.StartsWith("4321"), 100);
        }

        [Fact]
        public void ARoomMatchJoinsTheOpenRoomOfTheSameIdAndGreetsItsMaster()
        {
            OpenTop();
            var (peer, other) = Other();
            // The room's name starts with the id the player will type, followed by the peer's
            // player id.
            peer.Open("8642" + other.Common.PlayerId, new RoomOptions { MaxPlayers = 2 });
            Game.Tap(Top + "_room/_button");
            Game.Until(() => Active(Pages + "MultiRoomPage/_roomContent") && !UIManager.Instance.isUIChangingOrGuarding);
            Commands.Text(Pages + "MultiRoomPage/_roomId", "8642");
            Game.Tap(Pages + "MultiRoomPage/_start");
            Game.Until(() => Heard(peer, "Prepare"));
            // The player must be in the peer's room as a non-master.
            Assert.True(PhotonNetwork.room == peer.Room && !PhotonNetwork.isMasterClient);
        }

        [Fact]
        public void AFriendMatchListsTheFollowersFromLevel5AndAnInviteCallsTheFriendAndWaitsToItsTimeout()
        {
            GameServer.Player friend = null;
            OpenTop();
            var store = Game.Server.Store;
            // Followers are made at 400 and 0 experience; ??= keeps the first, the level-400 one,
            // as friend.
            foreach (var exp in new[] { 400, 0 })
            {
                var f = store.BySession(store.Login(store.NewPlayer("")).Auth.SessionId);
                (f.Common.Exp, f.Common.Name) = (exp, "Lv" + exp);
                f.Follows.Add(Me);
                friend ??= f;
            }
            const string page = Pages + "MultiRoomPage/";
            Game.Tap(Top + "_friend/_button");
            Game.Until(() => Active(page + "_friendContent") && !UIManager.Instance.isUIChangingOrGuarding);
            // Only the level-400 follower is listed, so one row is shown and no second prototype
            // row exists.
            Assert.Equal(new[] { friend.Common.PlayerId }, UserDataRepository.Instance.friends.Select(f => f.PlayerId));
            Assert.Equal("Lv400", Shown(page + "_scroll/_itemPrototype0/_name"));
            Assert.False(Active(page + "_scroll/_itemPrototype1"));
            var calls = Requests("friends/call/" + friend.Common.PlayerId);
            Game.Tap(page + "_scroll/_itemPrototype0/_submit");
            // Inviting opens a room named player id, underscore, friend id, and sends exactly one
            // call request for that friend.
            Game.Until(() => Active(Dialogs + "MultiMatchingDialog") && PhotonNetwork.room?.Name == Me.Common.PlayerId + "_" + friend.Common.PlayerId);
            Assert.Equal(calls + 1, Requests("friends/call/" + friend.Common.PlayerId));
            Game.Until(() => Active(Dialogs + "MultiTimeoutDialog"), 60);
            Game.Tap(Dialogs + "MultiTimeoutDialog/_cancel");
            Game.Until(() => !Active(Dialogs + "MultiTimeoutDialog") && !Active(Dialogs + "MultiMatchingDialog"));
        }
    
        /// <summary>A friend (another device, driven here) opens its friend match room for the player, who opens the friend list.</summary>
        private static (PhotonPeer, GameServer.Player) Invited()
        {
            OpenTop();
            var (peer, friend) = Other();
            friend.Follows.Add(Me);
            // The friend's room name is friend id, then player id: the reverse of the room the
            // player opens when it invites.
            peer.Open(friend.Common.PlayerId + "_" + Me.Common.PlayerId, new RoomOptions { MaxPlayers = 2 });
            Game.Tap(Top + "_friend/_button");
            Game.Until(() => Active(Pages + "MultiRoomPage/_friendContent") && !UIManager.Instance.isUIChangingOrGuarding);
            return (peer, friend);
        }

        [Fact]
        public void AFriendsInviteIsListedAndAcceptedIntoTheFriendsBattleAndItsResultIsReported()
        {
            var (peer, friend) = Invited();
            var common = UserDataRepository.Instance.common;
            // The single listed friend, whose room the peer opened, has IsCall set.
            Assert.True(UserDataRepository.Instance.friends.Single().IsCall);
            Game.Tap(Pages + "MultiRoomPage/_scroll/_itemPrototype0/_submit");
            Game.Until(() => Heard(peer, "Prepare") && !UIManager.Instance.isUIChangingOrGuarding);
            // Accepting makes the player join and send both Prepare and its costume; the peer's
            // Ready then draws the player's Start.
            Assert.True(Heard(peer, $"CostumePath_{common.LeaderCardId}_{common.GetCostumePath()}"));
            Say(peer, $"Ready_{friend.Common.PlayerId}_1_{friend.Common.LeaderCardId}_Costume/2");
            Game.Until(() => Heard(peer, "Start_" + common.PlayerId));
            Assert.Equal(friend.Common.PlayerId, UserDataRepository.Instance.battleEnemyPid);
            // The peer's side creates the friend battle on the server, with the player as
            // opponent, and announces its id to everyone in the room.
            var battle = Game.Server.Store.CreateBattle(friend, BattleType.MATCH_FRIEND, 0, Me).Id;
            Say(peer, "SceneChange_" + battle, PhotonTargets.All);
            Game.Until(() => SceneManager.GetActiveScene().name == "Battle");
            Assert.Equal(battle, UserDataRepository.Instance.battleId);
            // The friend, who moves first, goes silent: the game wins by timeout and reports the friend match's result.
            Game.Server.Store.Battle(friend, battle, b => { b.TurnStarted = b.TurnStarted.AddSeconds(-GameServer.Store.ThinkingTime); return null; });
            Game.Until(() => BattleTests.Message == "対戦相手の通信が切断されたことにより勝利しました。", 80);
            Game.Tap("DialogUI/BattleSingleDialog/_ok");
            Game.Until(() => SceneManager.GetActiveScene().name == "Home", 60);
            // The result goes out once, on the friend match path.
            Assert.Equal(1, Requests("multibattle/friendmatch/battle_result/" + battle));
        }

        [Fact]
        public void AnInviteWhoseRoomClosedBeforeItIsAcceptedShowsTheMissingRoomDialog()
        {
            var (peer, _) = Invited();
            // The peer leaves before the tap, so joining fails, the missing-room dialog replaces
            // matching, and the player ends in no room.
            peer.Leave();
            Game.Tap(Pages + "MultiRoomPage/_scroll/_itemPrototype0/_submit");
            Game.Until(() => Active(Dialogs + "MultiMissingRoomDialog") && !Active(Dialogs + "MultiMatchingDialog"));
            Game.Tap(Dialogs + "MultiMissingRoomDialog/_cancel");
            Game.Until(() => !Active(Dialogs + "MultiMissingRoomDialog"));
            Assert.Null(PhotonNetwork.room);
        }

        [Fact]
        public void AResultLeftPendingWhenTheAppClosedIsSentOnceByTheHomePageAndCountedOnce()
        {
            string battle = null;
            // Before Home loads, a finished CPU battle is made on the server and its key is left
            // in PlayerPrefs, as if the app had closed before reporting it.
            Game.Home(before: () =>
            {
                var b = Game.Server.Store.CreateBattle(Me, BattleType.CPU, 101);
                b.End(b.First, 0);
                battle = b.Id;
                PlayerPrefs.SetString("prefix_playerprefs_battle_result", "101/" + battle);
                PlayerPrefs.SetInt("EventType", 1);
            });
            var path = "multibattle/rankmatch/battle_result/101/" + battle;
            // The report's path ends in /1, and it is counted once.
            Assert.Equal(1, Requests(path + "/1"));
            // Both keys are deleted after sending, so a later Home load has nothing to resend.
            Assert.False(PlayerPrefs.HasKey("prefix_playerprefs_battle_result") || PlayerPrefs.HasKey("EventType"));
            Assert.Equal((GameServer.Store.RankWinPoint, 1), (Me.RankMatch.Point, Me.RankMatch.Win));

            // Loading Home again sends nothing more, and the points stay at one win's worth.
            SceneManager.LoadScene("Home");
            Game.Until(() => Active(Pages + "HomePage") && !UIManager.Instance.isUIChangingOrGuarding);
            Assert.Equal(1, Requests(path + "/1"));
            Assert.Equal(GameServer.Store.RankWinPoint, Me.RankMatch.Point);
        }
    
        [Fact]
        public void TheRankMatchRewardListShowsThePointRewardsGotAndTheRankingAndTitleRewardsGroupedByRange()
        {
            OpenRank(0);
            // RankWinPoint points mark the first point reward as got and leave the second not got.
            Me.RankMatch.Point = GameServer.Store.RankWinPoint;
            Game.Tap(Pages + "MultiRankMatchPage/_rewardList");
            Game.Until(() => Active(Pages + "MultiRewardPage") && !UIManager.Instance.isUIChangingOrGuarding);
            var repo = UserDataRepository.Instance;
            Assert.Equal(new[] { true, false }, repo.rankMatchPointReward.Select(r => r.IsGet));
            // Ranking rewards come in two ranges, 1 to 1 with two rewards and 2 to 10 with one;
            // title rewards cover 1 to 2 and 3 to 4.
            Assert.Equal(new[] { (1, 1, 2), (2, 10, 1) }, repo.rankingRewardList.Select(r => (r.Min, r.Max, r.rewards.Length)));
            Assert.Equal(new[] { (1, 2), (3, 4) }, repo.titleRewardList.Select(r => (r.Min, r.Max)));
            // A row per range; the range 2-10 shows its top number's digits and their suffix.
            var rows = Commands.Resolve(Pages + "MultiRewardPage/_rewardParent").transform;
            // Rows are counted only once four exist; row 1 is the 2 to 10 range, and only its
            // active _rankTop children count, in child order.
            Game.Until(() => rows.childCount == 4);
            Assert.Equal(new[] { "Image0", "Image1", "Image4" }, rows.GetChild(1).Find("_rankTop").Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name));
        }
    
        [Fact]
        public void TheHomunculusEventBannerOpensItsStatusWithThePlayersCatchPointsAndEveryonesCatch()
        {
            OpenRank(0, 5);
            (Me.HomuSelf, Me.HomuPoint) = (3, 120);
            // The expected total is read from the store, so the check holds whatever it happens to
            // be.
            var total = Game.Server.Store.HomuStatus(Me, 501).Status.Total;
            Game.Tap(Pages + "MultiRankMatchPage/_bannerBtn");
            const string page = Pages + "MultiEventStatusPage/";
            Game.Until(() => Active(page) && !UIManager.Instance.isUIChangingOrGuarding);
            // The page's three fields must show the total and the player's own catch with 体, and
            // the points with pt.
            Assert.Equal(new[] { total + "体", "3体", "120pt" }, new[] { "total", "self", "point" }.Select(f => Shown(page + "eventUI0/" + f)));
        }
    }
}
