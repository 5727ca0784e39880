/*
 * Drives the Home scene after login at different levels and checks which page or scene it opens
 * and what the home page shows. Game.Home takes a level, a flag and an optional step that changes
 * client or server state before the scene runs; the tests use that step to seed timestamps, stored
 * news ids or the last page. Below level 4 the scene moves on to the first story, at 4 it asks to
 * download, from 5 to 9 it opens the tutorial window, and at 10 it shows the home page with its
 * popups, banners and navigation. Shared seed data is changed only inside try/finally so later
 * tests start the same way.
 */
using System.Linq;
using Player;
using Sound;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class HomeTests
    {
        private const string Home = "PageUICanvas/PageUI/HomePage";
        /// <summary>
        /// Reads a label from either a Unity Text or a TextMeshPro component, whichever comes
        /// first; gives null when the node is missing.
        /// </summary>
        private static string Shown(string path) => Commands.Resolve(path)?.GetComponents<Component>().Select(c => c is Text t ? t.text : (c as TMPro.TMP_Text)?.text).FirstOrDefault(x => x != null);
        private static bool Active(string path) => Commands.Resolve(path) != null;

        [Fact]
        public void AtLevel10TheHomeSceneOpensTheHomePageWithItsDataAndTheHeader()
        {
            Game.Home();
            Assert.Equal("BuiltIn/BGM_02", SoundDevice.Playing["BGM"]);
            // The box's three seeded presents and the day's login bonus; the two cleared missions.
            Assert.Equal(("4", "2"), (Shown(Home + "/_presentNumFrame/_presentNum"), Shown(Home + "/_missionNumFrame/_missionNum")));
            // The home page's side buttons are present, and the debug button stays hidden.
            Assert.True(Active(Home + "/_stone") && Active(Home + "/_store") && Active(Home + "/_lesson") && Active(Home + "/_panel"));
            Assert.False(Active(Home + "/_debug"));
            Assert.Equal("1", Shown("PageUICanvas/HeaderParts/_rankText1"));
            // The character animator on L2DDraw starts in its first state.
            Assert.True(L2DDraw.Instance.GetComponentInChildren<Animator>().GetCurrentAnimatorStateInfo(0).IsName("live2d_1"));
        }

        [Fact]
        public void TheFooterPartsFollowThePageAndTheBackKeyGoesBack()
        {
            Game.Home();
            // The home page shows neither help nor a back button; both appear only on sub-pages.
            Assert.False(Active("PageUICanvas/HelpParts") || Active("PageUICanvas/FooterParts/_back"));
            Game.Tap("PageUICanvas/FooterParts/_menu");
            Game.Until(() => Active("PageUICanvas/PageUI/MenuTopPage") && !Active(Home));
            // The menu page sets its title in the right navigation bar.
            Assert.Equal(LangaugeManager.Instance.LocalizeText("Title_Menu"), Shown("PageUICanvas/RightNavigationParts/_title"));
            Game.Tap("PageUICanvas/HelpParts/_help");
            Assert.Equal("http://game-site.example/webview/help/menu.html", Application.openedURLs.Last());
            Engine.RunFor(1f);
            // After one second of frames the background effect has tinted to the menu's colour.
            Assert.Equal(new Color(1f, 0.75f, 0.75f, 1f), BgEffectParts.Instance._bg.color);

            Game.Tap("PageUICanvas/PageUI/MenuTopPage/_takeover/_button");
            // A second-level page shows the back button and a subtitle in place of the title.
            Game.Until(() => Active("PageUICanvas/PageUI/MenuTakeoverPage") && Active("PageUICanvas/FooterParts/_back"));
            Assert.Equal(LangaugeManager.Instance.LocalizeText("SubTitle_Takeover"), Shown("PageUICanvas/SubTitleParts/_title"));
            // Game.Back goes back one page, to the menu, and does not jump to the home page.
            Game.Back();
            Game.Until(() => Active("PageUICanvas/PageUI/MenuTopPage") && !Active("PageUICanvas/PageUI/MenuTakeoverPage"));
            Game.Tap("PageUICanvas/FooterParts/_home");
            Game.Until(() => Active(Home) && !Active("PageUICanvas/HelpParts"));
        }
    
        [Fact]
        public void BelowLevel4TheHomeScenePostsTheLevelAndStartsTheFirstStory()
        {
            // At level 2 the scene plays the story BGM and loads the Adventure scene with the
            // first tutorial script. It posts the level to the server, so the common data's
            // Tutorial field is 2, and it holds a positive token.
            Game.Home(2);
            Assert.Equal("BuiltIn/BGM_01", SoundDevice.Playing["BGM"]);
            Game.Until(() => SceneManager.GetActiveScene().name == "Adventure");
            Assert.Equal("tutorial_001", UserDataRepository.Instance.tutorialKey);
            Assert.True(UserDataRepository.Instance.token > 0);
            Assert.Equal(2, UserDataRepository.Instance.common.Tutorial);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AtLevel4TheDownloadConfirmLoadsTheDataInHomeOrGoesBackToTheTitle(bool yes)
        {
            Game.Home(4);
            Game.Until(() => Active("DialogUICanvas/PageUI/ConfirmDialog"));
            // The same theory runs once for each answer of the download confirm.
            Game.Tap("DialogUICanvas/PageUI/ConfirmDialog/" + (yes ? "_submit" : "_cancel"));
            if (!yes)
            {
                // Declining leaves for the Title scene, and nothing is downloaded.
                Game.Until(() => SceneManager.GetActiveScene().name == "Title");
                return;
            }
            Game.Until(() => Active("PageUICanvas/PageUI/HomeLoadingPage/_tips/_elementPrototype0"));
            // The loading page cycles tip images, and the second slot shows the second tip sprite.
            Assert.Equal("_tipsSprites1", Commands.Resolve("PageUICanvas/PageUI/HomeLoadingPage/_tips/_elementPrototype1/tipsImg").GetComponent<Image>().sprite.name);
            Game.Until(() => Active(Home));
            Assert.Equal("100%", Shown("PageUICanvas/PageUI/HomeLoadingPage/_progress"));
            // After loading, the downloaded bundle is listed in the Patch pref and a badge file is
            // written under persistentDataPath.
            Assert.Contains("common/blank.bundle", PlayerPrefs.GetString("Patch"));
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(Application.persistentDataPath, "AssetBundle/event/badge_xmas")));
        }

        [Fact]
        public void AnEventsOpeningStoryPlaysOnceInTheAdventureScene()
        {
            // The first seeded event is given an opening story for this test only and is cleared
            // in finally.
            var e = Game.Server.Store.Home.Events[0];
            e.StartAdv = "event_1_start";
            try
            {
                Game.Home(10, false);
                // The day's popups come first; each is closed with the back key until the story loads.
                for (int i = 0; i < 10 && !Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Adventure", 2f); i++) Input.Press(KeyCode.Escape);
                Assert.Equal("Adventure", SceneManager.GetActiveScene().name);
                Assert.Equal("event_1_start", UserDataRepository.Instance.playingEventAdv);
                // The played story is saved under the event id and type, which is how it plays
                // only once.
                Assert.Equal("event_1_start", PlayerPrefs.GetString(e.EventId + "_" + e.EventType));
            }
            finally { e.StartAdv = ""; }
        }

        [Fact]
        public void FromLevel5To9TheTutorialWindowOpens()
        {
            Game.Home(7);
            Game.Until(() => Active("PageUICanvas/PageUI/TutorialWindowPage"));
            Assert.False(Active(Home));
        }

        [Fact]
        public void AfterAMainStoryTheHomeSceneReloadsAndOpensTheStoryList()
        {
            Game.Home(10, false, () =>
            {
                // Setting the last page to a main story makes the Home scene reload into the story
                // list.
                UserDataRepository.Instance.lastPageType = UserDataRepository.LastPage_Type.Story_Main;
                UserDataRepository.Instance.storyLastId = 1;
            });
            Game.Until(() => Active("PageUICanvas/PageUI/SoloStoryListPage"));
            Assert.False(Active(Home));
            // The quests are loaded for chapter 1, and the last page is reset to Home, so the next
            // load opens the home page.
            Assert.Equal(1, UserDataRepository.Instance.quests.First().ChapterId);
            Assert.Equal(UserDataRepository.LastPage_Type.Home, UserDataRepository.Instance.lastPageType);
        }
    
        /// <summary>
        /// Looks up the server's record for the session the client is using.
        /// </summary>
        private static GameServer.Player Player() => Game.Server.Store.BySession(ObservableClient.headers["X-Session-Id"]);
        /// <summary>
        /// The order the test expects the popups to appear in.
        /// </summary>
        private static readonly string[] Popups = { "LoginBonus", "MonthlyReward", "MonthlyContinuation", "BannerSplash", "EventChristmas", "Notification" };
        private static string Dialog(string name) => "DialogUICanvas/PageUI/" + name + "Dialog";

        [Fact]
        public void ThePopupsComeInTheirOrderAndOnlyOnceADay()
        {
            // StoneRestDay and SockReward are set on the server record before the scene loads.
            Game.Home(10, false, () => { Player().StoneRestDay = 5; Player().SockReward = 1; });
            foreach (var name in Popups)
            {
                Game.Until(() => Active(Dialog(name)));
                // Presses back every half second until the dialog closes, at most twenty times,
                // since some popups take more than one press.
                for (int i = 0; i < 20 && Active(Dialog(name)); i++, Engine.RunFor(0.5f)) Game.Back();
            }
            // PanelMissionStatus set to 1 marks the popup chain as finished.
            Game.Until(() => PlayerPrefs.GetInt("PanelMissionStatus") == 1);

            SceneManager.LoadScene("Home");
            Game.Until(() => Active(Home));
            // On a reload the same day, none of the popups appears within five seconds.
            Assert.False(Engine.RunUntil(() => Popups.Any(p => Active(Dialog(p))), 5f));
        }

        [Fact]
        public void OnAnotherDayThanTheSessionsFirstTheHomePageGoesBackToTheTitle()
        {
            // Moving the stored timestamp back 86400 seconds, one whole day, makes the session
            // look started the day before.
            Game.Home(10, false, () => UserDataRepository.Instance.timestamp -= 86400);
            Game.Until(() => Active(Dialog("Single")));
            Assert.StartsWith("日付が変わりました", Shown(Dialog("Single") + "/_content"));
            Game.Tap(Dialog("Single") + "/_cancel");
            Game.Until(() => SceneManager.GetActiveScene().name == "Title");
        }

        [Fact]
        public void TheNewsBadgeCountsTheUnreadNoticesAndTheSecondRowOpensItsBody()
        {
            // Notice 2 is stored as read, so only notice 1 counts on the badge.
            Game.Home(10, true, () => PlayerPrefs.SetString("OpenNewsID", "{\"IdList\":[2]}"));
            Assert.Equal("1", Shown(Home + "/_newsNumFrame/_newsNum"));
            Game.Tap(Home + "/_notice");
            // The rows (Maintenance, then Welcome) are copies of one prototype: dump names the second "_proto(Clone)#1".
            Game.Until(() => Commands.Dump(Dialog("Notification")).Contains("_proto(Clone)#1"));
            Game.Tap(Dialog("Notification") + "/_scrollParent/_proto(Clone)#1/_submit");
            Game.Until(() => Shown(Dialog("WebView") + "/_title") == "Welcome");
            // Opening the notice adds its id after the ids already stored, making the list [2,1].
            Assert.Equal("{\"IdList\":[2,1]}", PlayerPrefs.GetString("OpenNewsID"));
        }
    
        [Fact]
        public void TheBannersInTheirWindowTurnEvery5SecondsAndANewStoryIsNoticed()
        {
            Game.Home();
            // A new solo story puts its notify text under the notify parent, and the list of
            // stories seen is then saved as "1".
            Game.Until(() => Commands.Dump(Home + "/_notifyParent").Contains("\"" + LangaugeManager.Instance.LocalizeText("Home_NotifySoloText") + "\""));
            var page = Commands.Resolve(Home).GetComponent<HomePage>();
            // The banner model holds id 2 before id 1.
            Assert.Equal(new[] { 2, 1 }, page.model.Select(b => b.Id));
            // Exactly one page toggle is on; Single throws if none or two are.
            int Shown() => Enumerable.Range(0, 2).Single(i => Commands.Resolve(Home + "/_pageParent/PageElement" + i).GetComponent<Toggle>().isOn);
            var before = Shown();
            // Running just over five seconds covers one banner turn.
            Engine.RunFor(5.1f);
            Assert.NotEqual(before, Shown());
            Assert.Equal("1", PlayerPrefs.GetString("LastSoloStoriesList"));

            // The first banner leads to the deck page.
            Game.Tap(Home + "/_pagingView/_elementPrototype0/_submit");
            Game.Until(() => Active("PageUICanvas/PageUI/DeckTopPage"));
        }

        [Fact]
        public void FullScreenHidesTheHeaderFooterAndPageButLeavesItsToggleAndATapBringsThemBack()
        {
            Game.Home();
            Game.Tap(Home + "/_fullScreen");
            // Full screen hides the header, footer and page buttons, while the toggle itself stays
            // and a second tap brings them back.
            Game.Until(() => !Active("PageUICanvas/HeaderParts") && !Active("PageUICanvas/FooterParts") && !Active(Home + "/_solo"));
            Assert.False(Active(Home + "/_debug"));
            Game.Tap(Home + "/_fullScreen");
            Game.Until(() => Active("PageUICanvas/HeaderParts") && Active("PageUICanvas/FooterParts") && Active(Home + "/_solo"));
            Assert.False(Active(Home + "/_debug"));
        }

        [Fact]
        public void TheNavigationButtonsOpenTheirPagesAndMultiWaitsForLevel5()
        {
            Game.Home();
            Game.Tap(Home + "/_multi");
            Game.Until(() => Active(Dialog("Single")));
            // Multi shows the unlock message in a single dialog and does not open a page.
            Assert.StartsWith("探偵団レベルが5になると解放されるよ！", Shown(Dialog("Single") + "/_content"));
            Game.Back();
            Game.Tap(Home + "/_solo");
            Game.Until(() => Active("PageUICanvas/PageUI/SoloTopPage"));
            Game.Back();
            Game.Tap(Home + "/_panel");
            Game.Until(() => Active(Dialog("PanelMission")));
        }

        [Fact]
        public void ALinkOpensItsPageAndAnItemDetailItsPopup()
        {
            Game.Home();
            var page = Commands.Resolve(Home).GetComponent<HomePage>();
            foreach (var (type, target) in new[] { ("main_story", "SoloMainStory"), ("partner_story", "SoloPartnerStory"), ("partner", "SoloPartner"), ("ai_battle", "SoloAiBattle") })
            {
                // Link runs as a coroutine on the page; each story or partner type opens its page.
                page.StartCoroutine(page.Link(type, 0));
                Game.Until(() => Active("PageUICanvas/PageUI/" + target + "Page"));
                Game.Back();
                // Waits for the UI change to finish, so the next Link is not dropped while a page
                // is still moving.
                Game.Until(() => Active(Home) && !UIManager.Instance.isUIChangingOrGuarding);
            }
            // A link that is not one of those types is opened as an external URL.
            page.StartCoroutine(page.Link("https://game-site.example/event/", 0));
            Game.Until(() => Application.openedURLs.LastOrDefault() == "https://game-site.example/event/");
            // An item detail opens the reward detail dialog.
            page.OnClickItemDetail(6, 0);
            Game.Until(() => Active(Dialog("RewardDetail")));
        }
    }
}
