using System;
using System.Collections.Generic;
using System.IO;
using Assets;
using awsS3;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class ProfileTests
    {
        private const string Pages = "PageUICanvas/PageUI/", Dialogs = "DialogUICanvas/PageUI/";
        private static string Shown(string path) => Commands.Resolve(path)?.GetComponent<Text>().text;
        private static string Text(string key) => LangaugeManager.Instance.LocalizeText(key);

        /// <summary>Logs in, loads Home and opens the menu.</summary>
        private static void Menu()
        {
            Game.Home(10);
            Game.Run(MasterDataRepository.Instance.MasterDataLoadAll());
            UIManager.Instance.ShowPage(Page.MenuTop);
            Game.Until(() => Commands.Resolve(Pages + "MenuTopPage") != null);
        }

        [Fact]
        public void TheSoundPageDownloadsAChaptersMissingVoicesIntoTheSoundFolder()
        {
            Menu();
            Game.Tap(Pages + "MenuTopPage/_sound/_button");
            var row = Pages + "MenuSoundDLPage/_parent/_downloadEachProto(Clone)";
            Game.Until(() => Shown(row) == string.Format(Text("ButtonText_SoundDownload"), 1));
            Game.Tap(row);
            Game.Until(() => Shown(Dialogs + "DoubleDialog/_content") == Text("DialogText_SoundDownload_Confirm"));
            Game.Tap(Dialogs + "DoubleDialog/_submit");
            Game.Until(() => Shown(Dialogs + "SingleDialog/_content") == Text("DialogText_SoundDownload_Success"));
            Assert.True(File.Exists(Path.Combine(CRISoundPlayer.LocalSoundDirectory, "ADV_01.acb")));
            Assert.False(File.Exists(Path.Combine(CRISoundPlayer.LocalSoundDirectory, "ADV_02.acb")));
            Game.Tap(Dialogs + "SingleDialog/_cancel");
            Game.Until(() => Commands.Resolve(row) == null);
        }

        [Fact]
        public void TheListingCheckFindsExactlyTheFilesMissingOrChanged()
        {
            Game.Login();
            Game.Run(CRISoundPlayer.Instance.SoundDataLoad("ADV_01", System.Reactive.Observer.Create<int>(_ => { })));
            SortedDictionary<string, bool> Check()
            {
                SortedDictionary<string, bool> found = null;
                Game.Run(S3Loader.LoadCheck(Configs.STRAGE_URI, "Sound/soundlist.json", Application.persistentDataPath, S3Loader.SOUND_ADVENTURE,
                    System.Reactive.Observer.Create<SortedDictionary<string, bool>>(x => found = x)));
                return found;
            }
            Assert.Equal(new SortedDictionary<string, bool> { ["ADV_01"] = true, ["ADV_02"] = false }, Check());
            File.AppendAllText(Path.Combine(CRISoundPlayer.LocalSoundDirectory, "ADV_01.acb"), "x");
            Assert.False(Check()["ADV_01"]);
        }
    }
}
