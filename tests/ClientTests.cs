/*
 * Exercises ObservableClient's results and error handling on the Title scene. Each test boots
 * Title, sends a request, waits until it has either an error or a result, and checks which
 * exception or response came back. CloseDialogAndSeeTitleReload runs DialogHandler as a coroutine
 * on UIManager, checks the SingleDialog text and taps cancel. It then reports whether the
 * TitlePage captured before has been destroyed, which shows the scene was loaded again.
 */
using System;
using Player;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>ObservableClient's answers and error paths against the server stand-in.</summary>
    public class ClientTests
    {
        private static string Shown(string path) => Commands.Resolve(path)?.GetComponent<Text>().text;

        /// <summary>Shows the handler's dialog for a finished request, closes it and returns whether the title was loaded again.</summary>
        private static bool CloseDialogAndSeeTitleReload<T>(ObservableYieldInstruction<T> api, string expectedText) where T : ResponseBase
        {
            // The title page is captured first so its later destruction can be detected.
            Game.Until(() => Commands.Resolve("PageUI/TitlePage") != null);
            var page = Commands.Resolve("PageUI/TitlePage");
            UIManager.Instance.StartCoroutine(ObservableClient.DialogHandler(api));
            Game.Until(() => Commands.Resolve("DialogUI/SingleDialog") != null);
            Assert.Contains(expectedText, Shown("DialogUI/SingleDialog/_content"));
            Game.Tap("DialogUI/SingleDialog/_cancel");
            // One second gives a scene reload time to replace the captured page.
            Engine.RunFor(1f);
            // Unity's overloaded equality makes a destroyed object compare equal to null, so this
            // is true only after a reload.
            return page == null;
        }

        [Fact]
        public void AGzippedAnswerIsReadLikeAPlainOne()
        {
            Game.Boot("Title");
            // The compression setting is asserted so the test really reads a gzipped answer.
            Assert.Equal(CompressType.GZip, ApplicationSettings.Instance.Compress);
            var api = ObservableClient.Get<BuildResponse>("build");
            Game.Until(() => api.HasError || api.Result != null);
            // A decoded timestamp within 60 seconds of now shows the body was read correctly.
            Assert.InRange(api.Result.Timestamp, DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60, DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 60);
        }

        [Fact]
        public void ANetworkFailureShowsThe440TextAndReturnsToTheTitle()
        {
            Game.Boot("Title");
            // The API address is pointed at a loopback port with nothing listening, so the request
            // fails to connect.
            Environment.SetEnvironmentVariable("GAME_API_URI", "http://127.0.0.1:9/api/");
            // Reachability is reset in finally so later tests are not affected.
            Application.internetReachability = NetworkReachability.NotReachable;
            try
            {
                var api = ObservableClient.Get<BuildResponse>("build");
                Game.Until(() => api.HasError || api.Result != null);
                // A failed connection becomes ReturnTitleException, and its dialog text contains
                // "440".
                Assert.IsType<ObservableClient.ReturnTitleException>(api.Error);
                Assert.True(CloseDialogAndSeeTitleReload(api, "440"));
            }
            finally { Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; }
        }

        [Fact]
        public void AnApiErrorBecomesAnApiExceptionWhoseDialogStaysOnTheScene()
        {
            Game.Boot("Title");
            var api = ObservableClient.Get<AuthResponse>("auth/unknown-uuid");
            Game.Until(() => api.HasError || api.Result != null);
            var error = Assert.IsType<ApiException>(api.Error);
            // The 404 code is carried in error.error.Code. Its dialog shows the code and leaves
            // the title page in place.
            Assert.Equal(404, error.error.Code);
            Assert.False(CloseDialogAndSeeTitleReload(api, "エラーコード：404"));
        }

        [Fact]
        public void AnUnknownSessionIsNotifiedAndSendsThePlayerBackToTheTitle()
        {
            Game.Boot("Title");
            // An unknown session id is set for both requests.
            ObservableClient.headers["X-Session-Id"] = "expired";
            // With the second argument true, the call fails with ReturnTitleException. Without it,
            // the response arrives with a notification.
            var thrown = ObservableClient.Get<CommonResponse>("commons", true);
            var api = ObservableClient.Get<CommonResponse>("commons");
            Game.Until(() => thrown.HasError && (api.HasError || api.Result != null));
            Assert.IsType<ObservableClient.ReturnTitleException>(thrown.Error);
            // The notification code 100000 marks the unknown session, and its message is the
            // dialog text.
            Assert.Equal(100000, api.Result.Notifications.Code);
            Assert.True(CloseDialogAndSeeTitleReload(api, api.Result.Notifications.Message));
        }
    }
}
