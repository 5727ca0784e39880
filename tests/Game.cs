using System;
using System.Collections;
using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Boots scenes through the start's scene table against the server stand-in, in-process on a free
    /// port, each test in a fresh data folder.
    /// </summary>
    public static class Game
    {
        public static readonly GameServer.Server Server;

        static Game()
        {
            Server = GameServer.Server.Start(0);
            Environment.SetEnvironmentVariable("GAME_API_URI", Server.ApiUri);
            Environment.SetEnvironmentVariable("GAME_STORAGE_URI", Server.StorageUri);
            Environment.SetEnvironmentVariable("GAME_HOST_MAP", "notifications.example=" + Server.BaseUrl);
            SceneTable.Register();
        }

        /// <summary>Clears every object and the saved data, then loads the scene and runs a few frames.</summary>
        public static void Boot(string scene, Action before = null)
        {
            foreach (var t in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).ToList())
                UnityEngine.Object.DestroyImmediate(t.gameObject);
            Environment.SetEnvironmentVariable("GAME_API_URI", Server.ApiUri);
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N")));
            PlayerPrefs.Reload();
            PhotonNetwork.Disconnect();
            ObservableClient.headers.Clear();
            Sound.SoundDevice.Playing.Clear();
            before?.Invoke();
            Engine.LoadSceneNow(scene);
            Engine.RunFrames(3);
        }

        /// <summary>Boots the title and logs in as a new player at this tutorial level (set on the server too).</summary>
        public static void Login(int tutorial = 0)
        {
            Boot("Title");
            Run(UserDataRepository.Instance.LoginTask());
            if (tutorial == 0) return;
            Run(ObservableClient.Post<CommonResponse>("commons", new System.Collections.Generic.Dictionary<string, string> { { "tutorial", tutorial.ToString() } }));
            UserDataRepository.Instance.common.Tutorial = tutorial;
        }

        /// <summary>
        /// Logs in at this tutorial level and loads the Home scene, as the title does after the download. From 10 on it
        /// waits for the Home page and closes the day's popups (login bonus, splash, news, ...) with the back key.
        /// </summary>
        public static void Home(int tutorial = 10, bool closePopups = true, Action before = null)
        {
            Login(tutorial);
            Run(MasterDataRepository.Instance.MasterDataLoadAll());
            before?.Invoke();
            UnityEngine.SceneManagement.SceneManager.LoadScene("Home");
            Engine.RunFrames(3);
            if (tutorial < 10 || !closePopups) return;
            Until(() => Commands.Resolve("PageUICanvas/PageUI/HomePage") != null);
            while (Engine.RunUntil(() => Popups.Any(p => Commands.Resolve($"DialogUICanvas/PageUI/{p}Dialog") != null) && !UIManager.Instance.isUIChangingOrGuarding, 3f))
                Back();
            Until(() => !UIManager.Instance.isUIChangingOrGuarding);
        }

        private static readonly string[] Popups = { "LoginBonus", "MonthlyReward", "MonthlyContinuation", "BannerSplash", "EventChristmas", "Notification" };

        /// <summary>Presses the device's back key once the screen takes input.</summary>
        public static void Back()
        {
            Until(() => !UIManager.Instance.isUIChangingOrGuarding);
            Input.Press(KeyCode.Escape);
            Engine.RunFrames(2);
        }

        /// <summary>Runs frames until the condition holds, failing the test after the game time runs out.</summary>
        public static void Until(Func<bool> condition, float seconds = 30f) => Assert.True(Engine.RunUntil(condition, seconds), "timed out");

        /// <summary>Taps the control at PATH once it is shown and takes input, as a player would.</summary>
        public static void Tap(string path)
        {
            Until(() => Commands.Resolve(path)?.GetComponent<UnityEngine.UI.Selectable>()?.IsInteractable() == true);
            Engine.RunFrames(2);
            Assert.StartsWith("tapped", Commands.Tap(path));
            Engine.RunFrames(1);
        }

        /// <summary>Runs a coroutine of the game's to its end on the frame loop.</summary>
        public static void Run(IEnumerator routine, float seconds = 60f)
        {
            var done = false;
            var host = new GameObject("TestHost").AddComponent<Host>();
            host.StartCoroutine(Wrap(routine, () => done = true));
            Until(() => done, seconds);
            UnityEngine.Object.Destroy(host.gameObject);
        }

        private static IEnumerator Wrap(IEnumerator routine, Action end) { yield return routine; end(); }

        private class Host : MonoBehaviour { }
    }
}
