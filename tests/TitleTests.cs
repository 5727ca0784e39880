/*
 * Tests the title scene end to end. Each test boots it with Game.Boot, sometimes passing a setup
 * action, then drives the UI through slash-separated object paths. It checks the playing sounds,
 * the dialog texts, the active scene and the stored data. An object whose path resolves to null
 * counts as inactive. Taps on the title page wait for Opened, because the page ignores input until
 * its opening animation has finished.
 */
using System.IO;
using System.Linq;
using Player;
using Sound;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class TitleTests
    {
        /// <summary>
        /// Only the Resolve result is null-guarded, so a path that exists must lead to an object
        /// that carries a Text component.
        /// </summary>
        private static string Shown(string path) => Commands.Resolve(path)?.GetComponent<Text>().text;
        private static bool Active(string path) => Commands.Resolve(path) != null;
        /// <summary>
        /// Looked up through the localizer on every use, so the comparison holds whatever language
        /// is loaded.
        /// </summary>
        private static string ServiceEnd => LangaugeManager.Instance.LocalizeText("ServiceEndText");
        /// <summary>Waits for the title page, shown once `build` has answered, and its one-second opening animation.</summary>
        private static void Opened() { Game.Until(() => Active("PageUI/TitlePage")); Engine.RunFor(2f); }

        [Fact]
        public void BootingTheTitleScenePlaysTheTitleBgm()
        {
            Game.Boot("Title");
            Assert.Equal("BuiltIn/BGM_01", SoundDevice.Playing["BGM"]);
            Assert.True(Assets.CRISoundPlayer.Instance.isInit);
        }

        [Fact]
        public void TheTitlePageShowsItsTextsAndTakesTapsOnlyAfterItsOpeningAnimation()
        {
            Game.Boot("Title");
            Game.Until(() => Active("PageUI/TitlePage"));
            Assert.Equal("Ver." + Application.version, Shown("PageUI/TitlePage/_version"));
            // This tap lands half a second after the page appears, still inside its one-second
            // animation. So it must open no dialog and start no SE.
            Commands.Tap("PageUI/TitlePage/_panel");
            Engine.RunFor(0.5f);
            Assert.False(Active("DialogUI/SingleDialog"));
            Assert.False(SoundDevice.Playing.ContainsKey("SE"));
        }

        [Fact]
        public void ATapOnTheTitleAfterTheServiceEndShowsTheServiceEndDialogEveryTime()
        {
            Game.Boot("Title");
            Opened();
            // The second round shows that the dialog returns after a cancel. The scene check after
            // the loop shows that cancelling never leaves the title scene.
            for (int i = 0; i < 2; i++)
            {
                Game.Tap("PageUI/TitlePage/_panel");
                Game.Until(() => Active("DialogUI/SingleDialog"));
                Assert.Equal("BuiltIn/SE_66", SoundDevice.Playing["SE"]);
                Assert.Equal(ServiceEnd, Shown("DialogUI/SingleDialog/_content"));
                Game.Tap("DialogUI/SingleDialog/_cancel");
                Game.Until(() => !Active("DialogUI/SingleDialog"));
            }
            Assert.Equal("Title", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void ABuildAnswerOf404AlsoEndsTheService()
        {
            // Points GAME_API_URI at a path the test server does not serve, so the build request
            // fails with 404. That failure must produce the same service-end dialog.
            Game.Boot("Title", () => System.Environment.SetEnvironmentVariable("GAME_API_URI", Game.Server.BaseUrl + "missing/"));
            Opened();
            Game.Tap("PageUI/TitlePage/_panel");
            Game.Until(() => Active("DialogUI/SingleDialog"));
            Assert.Equal(ServiceEnd, Shown("DialogUI/SingleDialog/_content"));
        }

        [Fact]
        public void TheTitleMenuHidesTakeoverAfterTheServiceEndAndOpensTheContactPage()
        {
            // The agreement flag is stored before boot. The menu must then hide _takeover, and
            // tapping _contact must load a support webview page.
            Game.Boot("Title", () => PlayerPrefs.SetInt("prefix_playerprefs_agreement", 1));
            Opened();
            Game.Tap("PageUI/TitlePage/_menu");
            Game.Until(() => Active("DialogUI/TopMenuDialog"));
            Assert.False(Active("DialogUI/TopMenuDialog/_takeover"));
            Game.Tap("DialogUI/TopMenuDialog/_contact");
            Assert.StartsWith("https://support.example/webview/support/", UniWebView.LoadedUrls.Last());
        }

        [Theory]
        [InlineData(true, "DialogText_CacheClear_Success")]
        [InlineData(false, "DialogText_CacheClear_Failed")]
        public void TheCacheClearDeletesTheDownloadsAndSaysWhetherItWorked(bool foldersExist, string text)
        {
            Game.Boot("Title");
            var data = Application.persistentDataPath;
            var files = new[] { "Sound/a.acb", "Master/master.json", "AssetBundle/common/blank.bundle" };
            // When foldersExist is false, nothing is written, so the clear has nothing to delete
            // and must report failure.
            if (foldersExist)
                foreach (var f in files) { Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(data, f))); File.WriteAllText(Path.Combine(data, f), "x"); }
            PlayerPrefs.SetString("Patch", "{}");
            PlayerPrefs.SetString("prefix_playerprefs_birthday", "2000");
            UIManager.Instance.ShowDialog(Dialog.TopCacheClear, null);
            Game.Tap("DialogUI/TopCacheClearDialog/_submit");
            Game.Until(() => Active("DialogUI/SingleDialog"));
            Assert.Equal(LangaugeManager.Instance.LocalizeText(text), Shown("DialogUI/SingleDialog/_content"));
            Assert.DoesNotContain(files, f => File.Exists(Path.Combine(data, f)));
            // Worked cases: with true, both keys are removed, so the right side is true and equals
            // foldersExist. With false, the keys survive, so both sides are false.
            Assert.Equal(foldersExist, !PlayerPrefs.HasKey("Patch") && !PlayerPrefs.HasKey("prefix_playerprefs_birthday"));
        }

        [Fact]
        public void TheTakeoverDialogSendsThePlayerBackToTheTitleAfterTheServiceEnd()
        {
            Game.Boot("Title");
            // Holds the first page. Unity's overloaded == treats a destroyed object as null, so
            // the last wait proves that a new title page replaced it.
            Game.Until(() => Commands.Resolve("PageUI/TitlePage") != null);
            var page = Commands.Resolve("PageUI/TitlePage");
            // The menu is opened beneath the takeover dialog, and both get the same
            // serviceEndTime, so the takeover submit ends on the service-end dialog.
            UIManager.Instance.ShowDialog(Dialog.TopMenu, new TopMenuDialogData { serviceEndTime = "2019/4/24 0:00:00" });
            UIManager.Instance.ShowDialog(Dialog.TopTakeover, new TopTakeoverDialogData { serviceEndTime = "2019/4/24 0:00:00" });
            Game.Until(() => Active("DialogUI/TopTakeoverDialog/_takeoverCode"));
            Commands.Text("DialogUI/TopTakeoverDialog/_takeoverCode", "ABCDEFGHJKLM");
            Game.Tap("DialogUI/TopTakeoverDialog/_submit");
            Game.Until(() => Shown("DialogUI/SingleDialog/_content") == ServiceEnd);
            Game.Tap("DialogUI/SingleDialog/_cancel");
            Game.Until(() => page == null && Active("PageUI/TitlePage") && !Active("DialogUI/TopTakeoverDialog"));
        }
    }
}
