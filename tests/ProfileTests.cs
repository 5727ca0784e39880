/*
 * UI and API tests for the profile, friends, the menu and its links, the web view dialog, and
 * sound downloads. Most tests reach a page through the menu or Home, tap, and compare shown texts.
 * Texts that come from localization are compared with LocalizeText, so they follow whatever
 * language is loaded. A few tests reach past the UI: the server store creates a second player to
 * follow, API calls check the server's error codes, and the sound check compares files in the
 * local sound folder with the remote listing.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets;
using awsS3;
using Player;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class ProfileTests
    {
        private const string Pages = "PageUICanvas/PageUI/", Dialogs = "DialogUICanvas/PageUI/";
        private static string Shown(string path) => Commands.Resolve(path)?.GetComponent<Text>().text;
        private static bool Active(string path) => Commands.Resolve(path) != null;
        /// <summary>
        /// Looks up a localized text by key, so an assertion matches the current language's wording
        /// rather than a fixed string.
        /// </summary>
        private static string Text(string key) => LangaugeManager.Instance.LocalizeText(key);

        /// <summary>Logs in, loads Home and opens the menu from the footer.</summary>
        private static void Menu()
        {
            Game.Home();
            Game.Tap("PageUICanvas/FooterParts/_menu");
            Game.Until(() => Active(Pages + "MenuTopPage"));
        }

        private static void Submit(string dialog, string text)
        {
            // Waits for the input field before typing, because the dialog opens after the tap that
            // requested it. Commands.Text sets the field, and then the dialog's submit button is
            // tapped.
            Game.Until(() => Active(Dialogs + dialog + "/_input"));
            Commands.Text(Dialogs + dialog + "/_input", text);
            Game.Tap(Dialogs + dialog + "/_submit");
        }

        [Fact]
        public void TheProfileShowsTheDetailsChangesNameAndTitleAndLeadsToTheLevelRewards()
        {
            Menu();
            Game.Tap(Pages + "MenuTopPage/_profile/_button");
            var profile = Pages + "ProfilePage/";
            // The profile starts with the title "Novice Detective".
            Game.Until(() => Shown(profile + "_title") == "Novice Detective");
            Assert.Equal("ID:" + UserDataRepository.Instance.common.PlayerId, Shown(profile + "_playerId"));
            // The five counts are checked in the order given by the field list: level, login days,
            // cards, titles and partners held.
            Assert.Equal(new[] { "1", "1", "12", "3", "2" }, new[] { "_level", "_login", "_getCard", "_getTitle", "_getPartner" }.Select(f => Shown(profile + f)));

            Game.Tap(profile + "_changeName");
            Submit("InputDialog", "ミナト");
            Game.Until(() => Shown(profile + "_name") == "ミナト");

            Game.Tap(profile + "_changeTitle");
            // Choosing the second part of the first title group previews "Great " as the title's
            // first part. Submitting joins it with the rest of the title, which gives "Great
            // Detective".
            Game.Tap(Dialogs + "TitleDialog/_scroll/_itemPrototype0/_children1");
            Assert.Equal("Great ", Shown(Dialogs + "TitleDialog/_before"));
            Game.Tap(Dialogs + "TitleDialog/_submit");
            Game.Until(() => Shown(profile + "_title") == "Great Detective");

            Game.Tap(profile + "_levelDetail");
            // A new player is at level 1 with 0 of 100 experience. The reward list's first row is
            // the level 10 reward.
            Game.Until(() => Shown(Pages + "LevelTopPage/_exp") == "0/100");
            Assert.Equal("Lv.1", Shown(Pages + "LevelTopPage/_level"));
            Game.Tap(Pages + "LevelTopPage/_reward");
            Game.Until(() => Shown(Pages + "LevelRewardPage/_scroll/_itemPrototype0/_title") == "レベル10報酬");
            Assert.Equal("Stonex50", Shown(Pages + "LevelRewardPage/_scroll/_itemPrototype0/_reward"));
            // One Back leaves the reward page and a second leaves the level page, which returns to
            // the profile.
            Game.Back();
            Game.Back();
            Game.Until(() => Active(Pages + "ProfilePage"));
        }

        [Fact]
        public void ANameTheServerRefusesOpensTheNameDialogAgain()
        {
            Menu();
            Game.Tap(Pages + "MenuTopPage/_profile/_button");
            Game.Tap(Pages + "ProfilePage/_changeName");
            // A name of spaces only is sent and refused by the server. Closing the error brings
            // the input dialog back so the player can try again.
            Submit("InputDialog", "   ");
            Game.Until(() => Shown(Dialogs + "SingleDialog/_content")?.EndsWith("名前は1～8文字で入力してください。") == true);
            Game.Tap(Dialogs + "SingleDialog/_cancel");
            Game.Until(() => Active(Dialogs + "InputDialog"));
        }

        [Fact]
        public void AFoundPlayerIsFollowedAndUnfollowedFromTheFriendPages()
        {
            // Registers and logs in a second player in the server store, only to get a real ID to
            // search for.
            var other = Game.Server.Store.Login(Game.Server.Store.NewPlayer("2")).Commons.PlayerId;
            Game.Home();
            Game.Tap(Pages + "HomePage/_friend");
            Game.Tap(Pages + "FriendTopPage/_search");
            // The search dialog shows the player's own ID under a fixed label.
            Game.Until(() => Shown(Dialogs + "FriendSearchDialog/_playerid") == "あなたのID  " + UserDataRepository.Instance.common.PlayerId);
            Submit("FriendSearchDialog", other);
            var row = Pages + "FriendListPage/_scroll/_itemPrototype0/";
            Game.Until(() => Shown(row + "_playerId") == "ID:" + other);
            // A row without a status image marks a player who isn't followed yet.
            Assert.False(Active(row + "_statusImageList"));

            Game.Tap(row + "_submit");
            Game.Until(() => Shown(Dialogs + "FriendFollowDialog/_title") == Text("FriendFollow_TitleFollow"));
            Game.Tap(Dialogs + "FriendFollowDialog/_submit");
            // The follow dialog's title shows that this is a follow, and submitting it shows the
            // status image on the row.
            Game.Until(() => Active(row + "_statusImageList"));

            Game.Back();
            Game.Tap(Pages + "FriendTopPage/_list");
            // The friend list now holds the followed player. Its dialog offers removal, and
            // submitting that removes the status, which leaves the server's friend list empty.
            Game.Until(() => Active(Pages + "FriendListPage") && Shown(row + "_playerId") == "ID:" + other);
            Game.Tap(row + "_submit");
            Game.Until(() => Shown(Dialogs + "FriendFollowDialog/_title") == Text("FriendFollow_TitleRemove"));
            Game.Tap(Dialogs + "FriendFollowDialog/_submit");
            Game.Until(() => !Active(row + "_statusImageList"));
            Assert.Empty(Game.Server.Store.Friends(Game.Server.Store.BySession(ObservableClient.headers["X-Session-Id"])));
        }

        [Fact]
        public void TheServerRefusesFollowingOneselfOrTwiceAndFindsNoUnknownPlayer()
        {
            var other = Game.Server.Store.Login(Game.Server.Store.NewPlayer("2")).Commons.PlayerId;
            Game.Login(10);
            // Returns the ApiException code, or null when the request succeeded or failed in
            // another way.
            int? Code<T>(ObservableYieldInstruction<T> api)
            {
                Game.Run(api);
                return (api.Error as ApiException)?.error.Code;
            }
            // Status "1" is the follow request that the form sends.
            int? Follow(string pid) => Code(ObservableClient.Post<FriendResponse>("friends", new Dictionary<string, string> { { "player_id", pid }, { "status", "1" } }));
            // The server refuses a follow of oneself and a second follow of the same player with
            // 400, and a search for an unknown ID with 404.
            Assert.Equal(400, Follow(UserDataRepository.Instance.common.PlayerId));
            Assert.Null(Follow(other));
            Assert.Equal(400, Follow(other));
            Assert.Equal(404, Code(ObservableClient.Get<FriendResponse>("friends/search/000000000")));
        }

        [Fact]
        public void TheMenuShowsTheTakeoverCodeAndOpensItsPagesAndLinks()
        {
            Menu();
            // The menu plays its own background track.
            Assert.Equal("BuiltIn/BGM_02", Sound.SoundDevice.Playing["BGM"]);
            // The takeover code is fetched through the API first, so the page's code can be
            // compared with what the server gives.
            var takeover = ObservableClient.Get<TakeoverResponse>("auth/takeover");
            Game.Run(takeover);
            Game.Tap(Pages + "MenuTopPage/_takeover/_button");
            Game.Until(() => Shown(Pages + "MenuTakeoverPage/_code") == takeover.Result.auth.TakeoverCode);
            foreach (var page in new[] { "MenuTakeover", "MenuSetting", "MenuOther" })
            {
                // The takeover page is already open from the tap above. Each other page's button
                // is named from its page name without the four-letter prefix, in lower case:
                // "MenuSetting" becomes "_setting".
                if (page != "MenuTakeover") Game.Tap(Pages + "MenuTopPage/_" + page.Substring(4).ToLower() + "/_button");
                // The right navigation must also show the menu title, which proves that the page
                // is fully shown and not just created.
                Game.Until(() => Active(Pages + page + "Page") && Commands.Dump("PageUICanvas/RightNavigationParts").Contains(Text("Title_Menu")));
                Game.Back();
                Game.Until(() => Active(Pages + "MenuTopPage"));
            }
            Game.Tap(Pages + "MenuTopPage/_help/_button");
            Game.Tap(Pages + "MenuTopPage/_wiki/_button");
            // The help and wiki buttons open external URLs. The last two entries of openedURLs are
            // those two, in tap order.
            Assert.Equal(new[] { "http://game-site.example/webview/help/", "https://appmedia.jp/revolve" }, Application.openedURLs.Skip(Application.openedURLs.Count - 2));
            Game.Tap(Pages + "MenuTopPage/_contact/_button");
            // The contact button loads its page in UniWebView, with the player ID as the first
            // query value.
            Assert.StartsWith("https://game-site.example/webview/support/?user_id=" + UserDataRepository.Instance.common.PlayerId + "&", UniWebView.LoadedUrls.Last());
            // The back key closes the web view, which ends the page's guard: the menu takes taps again.
            Assert.Equal("closed the web view", Commands.Back());
            // If the guard were still on, this tap would be ignored and the wait below would time
            // out.
            Game.Tap(Pages + "MenuTopPage/_other/_button");
            Game.Until(() => Active(Pages + "MenuOtherPage"));
        }

        [Fact]
        public void TheMenusTitleButtonLoadsTheTitleScene()
        {
            Menu();
            Game.Tap(Pages + "MenuTopPage/_title/_button");
            // The title button leaves Home for the Title scene.
            Game.Until(() => SceneManager.GetActiveScene().name == "Title");
        }

        [Fact]
        public void ANoticeOpensInTheWebViewDialogAndClosesWithIt()
        {
            Game.Home();
            // GameObject.Find finds active objects only, so the search starts at the canvas and
            // uses Transform.Find, which also reaches the inactive dialog below it.
            var notices = GameObject.Find("DialogUICanvas").transform.Find("PageUI/NotificationDialog").GetComponent<NotificationDialog>();
            notices.DisplayHtml(new TronModel { id = 1, title = "Notice", body = "<p>Hello</p>" });
            Game.Until(() => Shown(Dialogs + "WebViewDialog/_title") == "Notice");
            Assert.Equal(UniWebViewHelper.PersistentDataURLForPath("index.html"), UniWebView.LoadedUrls.Last());
            // DisplayHtml puts the notice title and body into an HTML file in persistentDataPath
            // and loads that file in the web view dialog under the notice's title.
            Assert.Contains("<title>Notice</title></head><body><p>Hello</p></body>", File.ReadAllText(Path.Combine(Application.persistentDataPath, "index.html")));
            Game.Tap(Dialogs + "WebViewDialog/_cancel");
            // Cancelling closes the dialog and also removes the UniWebView object.
            Game.Until(() => !Active(Dialogs + "WebViewDialog") && !Active("UniWebView"));

            // The dialog can also be opened directly with a URL. The web view then loads that URL
            // as it is.
            UIManager.Instance.ShowDialog(Dialog.WebView, new WebViewDialogData { title = "Page", url = "http://game-site.example/webview/help/" });
            Game.Until(() => UniWebView.LoadedUrls.Last() == "http://game-site.example/webview/help/" && Active("UniWebView"));
        }

        [Fact]
        public void TheSoundPageDownloadsAChaptersMissingVoicesIntoTheSoundFolder()
        {
            Menu();
            Game.Tap(Pages + "MenuTopPage/_sound/_button");
            var row = Pages + "MenuSoundDLPage/_parent/_downloadEachProto(Clone)";
            // The first row offers chapter 1's voices.
            Game.Until(() => Shown(row) == string.Format(Text("ButtonText_SoundDownload"), 1));
            Game.Tap(row);
            Game.Until(() => Shown(Dialogs + "DoubleDialog/_content") == Text("DialogText_SoundDownload_Confirm"));
            Game.Tap(Dialogs + "DoubleDialog/_submit");
            Game.Until(() => Shown(Dialogs + "SingleDialog/_content") == Text("DialogText_SoundDownload_Success"));
            // Only chapter 1's voice file is downloaded. After the success dialog closes, the row
            // moves on to chapter 2.
            Assert.True(File.Exists(Path.Combine(CRISoundPlayer.LocalSoundDirectory, "ADV_01.acb")));
            Assert.False(File.Exists(Path.Combine(CRISoundPlayer.LocalSoundDirectory, "ADV_02.acb")));
            Game.Tap(Dialogs + "SingleDialog/_cancel");
            Game.Until(() => Shown(row) == string.Format(Text("ButtonText_SoundDownload"), 2));
        }

        [Fact]
        public void TheListingCheckFindsExactlyTheFilesMissingOrChanged()
        {
            Game.Login();
            // Loading ADV_01 downloads its sound file, so one listed file is present and one is
            // missing before the check.
            Game.Run(CRISoundPlayer.Instance.SoundDataLoad("ADV_01", System.Reactive.Observer.Create<int>(_ => { })));
            SortedDictionary<string, bool> Check()
            {
                SortedDictionary<string, bool> found = null;
                // LoadCheck reports its result through the observer, which is captured in found
                // and returned once Game.Run finishes.
                Game.Run(S3Loader.LoadCheck(Configs.STRAGE_URI, "Sound/soundlist.json", Application.persistentDataPath, S3Loader.SOUND_ADVENTURE,
                    System.Reactive.Observer.Create<SortedDictionary<string, bool>>(x => found = x)));
                return found;
            }
            // True marks a file that is present and matches the listing, and false marks one that
            // is missing.
            Assert.Equal(new SortedDictionary<string, bool> { ["ADV_01"] = true, ["ADV_02"] = false }, Check());
            // Appending a byte changes the file, so the check flags it even though the file
            // exists.
            File.AppendAllText(Path.Combine(CRISoundPlayer.LocalSoundDirectory, "ADV_01.acb"), "x");
            Assert.False(Check()["ADV_01"]);
        }
    }
}
