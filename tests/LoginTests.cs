/*
 * Runs the title flow end to end: each test boots the Title scene through Game, drives coroutines,
 * taps and waits, and then reads the results from PlayerPrefs, UserDataRepository.Instance and
 * ObservableClient's headers. Login leaves a logged-in account behind, so later steps start from a
 * player with a session. StartTitleStep then starts a private TitlePage coroutine that the test
 * chooses, so each stage of the flow can be entered directly.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The title's steps behind the service-end check, begun by the test itself after logging in.</summary>
    public class LoginTests
    {
        private static bool Active(string path) => Commands.Resolve(path) != null;
        /// <summary>
        /// Yields null when the path does not resolve, but throws if the resolved object has no
        /// Text component.
        /// </summary>
        private static string Shown(string path) => Commands.Resolve(path)?.GetComponent<Text>().text;

        /// <summary>
        /// Title is booted first so the repository and scene exist, then LoginTask runs to
        /// completion. On a clean device this makes a new account; on a second run it logs in again
        /// with the stored uuid, as the first test shows.
        /// </summary>
        private static void Login()
        {
            Game.Boot("Title");
            Game.Run(UserDataRepository.Instance.LoginTask());
        }

        /// <summary>Starts one of TitlePage's own coroutines, as its flow would after the check.</summary>
        internal static void StartTitleStep(string step)
        {
            // TitlePage appears only once the scene has loaded, so without this wait the lookup
            // below could return null.
            Game.Until(() => UnityEngine.Object.FindObjectOfType<TitlePage>() != null);
            var page = UnityEngine.Object.FindObjectOfType<TitlePage>();
            // GetMethod searches only non-public instance methods, so a misspelt or public name
            // gives null and Invoke throws. The method must return an IEnumerator for the cast to
            // hold, and starting it on the page ties the coroutine to that component.
            page.StartCoroutine((IEnumerator)typeof(TitlePage).GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, null));
        }

        [Fact]
        public void ANewPlayerIsMadeAndLaterLogsInAgainByItsUuid()
        {
            // The first login must store both the uuid and the player id in PlayerPrefs, and it
            // leaves the tutorial step at zero.
            Login();
            var uuid = PlayerPrefs.GetString("prefix_playerprefs_uuid");
            var playerId = UserDataRepository.Instance.common.PlayerId;
            // The session header is kept now to prove that the second login replaces it.
            var session = ObservableClient.headers["X-Session-Id"];
            Assert.False(string.IsNullOrEmpty(uuid));
            Assert.Equal(playerId, PlayerPrefs.GetString("prefix_playerprefs_playerid"));
            Assert.Equal(0, UserDataRepository.Instance.common.Tutorial);

            // PlayerPrefs is not cleared, so this second login reuses the stored uuid: the same
            // player id comes back with a new X-Session-Id.
            Game.Run(UserDataRepository.Instance.LoginTask());
            Assert.Equal(uuid, UserDataRepository.Instance.auth.Uuid);
            Assert.Equal(playerId, UserDataRepository.Instance.common.PlayerId);
            Assert.NotEqual(session, ObservableClient.headers["X-Session-Id"]);
        }

        [Fact]
        public void TheTermsDialogShowsTheTermsAndAnswersYesOrNo()
        {
            Game.Boot("Title");
            // Cancel is tried before submit, and each pass opens a fresh dialog and waits for it
            // to close, so the next ShowDialog never meets the old one.
            foreach (var (button, decision) in new[] { ("_cancel", DecisionType.No), ("_submit", DecisionType.Yes) })
            {
                var dialog = UIManager.Instance.ShowDialog(Dialog.AgreementWebView, new AgreementWebViewDialogData { title = "terms", url = "http://legal.terms.example/kiyaku.html" });
                Game.Tap("DialogUI/AgreementWebViewDialog/" + button);
                Assert.Equal(decision, dialog.decisionType);
                // LoadedUrls records every load, and its last entry must be the URL passed in the
                // dialog's data.
                Assert.Equal("http://legal.terms.example/kiyaku.html", UniWebView.LoadedUrls.Last());
                Game.Until(() => !Active("DialogUI/AgreementWebViewDialog"));
            }
        }

        [Fact]
        public void ANewPlayerNamesThemselvesAndStartsTheFirstStoryInTheAdventureScene()
        {
            Login();
            StartTitleStep("OnNameChangeTask");
            Game.Until(() => Active("DialogUI/InputDialog/_input"));
            Engine.RunFor(0.5f);

            // An empty name is refused, so after submit the input dialog is still there.
            Commands.Text("DialogUI/InputDialog/_input", "");
            Game.Tap("DialogUI/InputDialog/_submit");
            Assert.True(Active("DialogUI/InputDialog"));

            // Only kana, kanji, ASCII and the listed symbols pass; the edit ends cut to 8 characters.
            Commands.Text("DialogUI/InputDialog/_input", "ミナト★ab\U0001F600cdefgh");
            // Trace: the star and the emoji are dropped, leaving ミナトabcdefgh, eleven characters,
            // and the cut to eight keeps ミナトabcde.
            Assert.Equal("ミナトabcde", Commands.Resolve("DialogUI/InputDialog/_input").GetComponent<InputField>().text);
            Game.Tap("DialogUI/InputDialog/_submit");

            // A valid name leads to the Adventure scene with the name saved, tutorial step 1, a
            // positive token and the first story's key.
            Game.Until(() => SceneManager.GetActiveScene().name == "Adventure");
            Assert.Equal("ミナトabcde", UserDataRepository.Instance.common.Name);
            Assert.Equal(1, UserDataRepository.Instance.common.Tutorial);
            Assert.True(UserDataRepository.Instance.token > 0);
            Assert.Equal("tutorial_001", UserDataRepository.Instance.tutorialKey);
        }

        [Fact]
        public void APlayerPastTheFirstStoryConfirmsTheDownloadAndLoadsTheHomeScene()
        {
            Login();
            // The server record is raised to step 4 and the local copy set to match, so ShowPage
            // treats the player as past the first story.
            Game.Run(ObservableClient.Post<CommonResponse>("commons", new System.Collections.Generic.Dictionary<string, string> { { "tutorial", "4" } }));
            UserDataRepository.Instance.common.Tutorial = 4;
            StartTitleStep("ShowPage");
            Game.Until(() => Active("DialogUI/ConfirmDialog"));
            // This is a substring check over the dialog's whole dump, not a check on a single
            // field.
            Assert.Contains("830", Commands.Dump("DialogUI/ConfirmDialog"));
            Game.Tap("DialogUI/ConfirmDialog/_submit");

            Game.Until(() => Active("PageUI/LoadingPage"));
            Game.Until(() => SceneManager.GetActiveScene().name == "Home");
            // After Home loads, the bundle file must exist under persistentDataPath and its path
            // must be recorded in the Patch preference.
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "AssetBundle/common/blank.bundle")));
            Assert.Contains("common/blank.bundle", PlayerPrefs.GetString("Patch"));
        }
    
        [Fact]
        public void ATakeoverCodeMovesTheDeviceToItsPlayerAndASerialCodeWorksOnce()
        {
            Login();
            // The code is issued to the first account, whose player id is kept as the owner.
            var code = ObservableClient.Get<TakeoverResponse>("auth/takeover");
            Game.Run(code);
            var owner = UserDataRepository.Instance.common.PlayerId;

            Game.Boot("Title");
            Game.Run(UserDataRepository.Instance.LoginTask());
            var wrong = ObservableClient.Post<DefaultResponse>("auth/takeover", new System.Collections.Generic.Dictionary<string, string> { { "takeover_code", "NOSUCHCODE00" } });
            var right = ObservableClient.Post<DefaultResponse>("auth/takeover", new System.Collections.Generic.Dictionary<string, string> { { "takeover_code", code.Result.auth.TakeoverCode } });
            // Waits until the made-up code has failed and the issued one has finished either way;
            // Assert.Null on its Error then tells success from failure.
            Game.Until(() => wrong.HasError && (right.HasError || right.Result != null));
            Assert.Null(right.Error);
            // A fresh login after the takeover must land on the owner's player id.
            Game.Run(UserDataRepository.Instance.LoginTask());
            Assert.Equal(owner, UserDataRepository.Instance.common.PlayerId);

            // The second redemption starts only after the first has finished, so the order is
            // fixed: the first succeeds and the repeat fails with ApiException.
            var first = ObservableClient.Get<SerialcodeResponse>("serialcode/revolve/SERIAL001");
            Game.Until(() => first.HasError || first.Result != null);
            var again = ObservableClient.Get<SerialcodeResponse>("serialcode/revolve/SERIAL001");
            Game.Until(() => again.HasError || again.Result != null);
            Assert.Null(first.Error);
            Assert.IsType<ApiException>(again.Error);
        }
    }
}
