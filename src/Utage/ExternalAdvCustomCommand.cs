/*
 * Registers the project's own script commands with the Utage parser. At boot it hooks
 * CreateCustomCommand into the parser event and gives the appearance screen the scene's AdvEngine.
 * The factory maps each command id to a command object built with the scene references it needs. A
 * cue-sheet list collects the sheets loaded by RevolveAdvCueSheet rows until an EndScenario row
 * takes them over for unloading.
 */
using Assets;
using System.Collections.Generic;
using UnityEngine;

namespace Utage
{
    public class ExternalAdvCustomCommand : AdvCustomCommandManager
    {
        /// <summary>
        /// ボイス再生
        /// </summary>
        public const string RevolveAdvVoice = "RevolveAdvVoice";

        /// <summary>
        /// ADVキューシート類追加
        /// </summary>
        public const string RevolveAdvCueSheet = "RevolveAdvCueSheet";

        /// <summary>
        /// BGM再生
        /// </summary>
        public const string BattleBgm = "BattleBgm";

        /// <summary>
        /// ストーリーフレーム
        /// </summary>
        [SerializeField] AdvStoryFrame storyFrame;

        /// <summary>
        /// キャラクター表示
        /// </summary>
        [SerializeField] AdvCharaAppearance charaAppear;

        // CRIのキューシートリスト
        List<string> listCuesheet;

        static Dictionary<string, int> adg;

        public override void OnBootInit()
        {
            // Commands are built through this handler only after this subscription.
            AdvCommandParser.OnCreateCustomCommandFromID += CreateCustomCommand;
            var advEngine = FindObjectOfType<AdvEngine>();

            // キャラクター表示用に設定
            charaAppear.SetEngine(advEngine);
        }

        public override void OnClear()
        {
        }

        /// <summary>
        /// Ids not listed leave command as it was passed in.
        /// </summary>
        public void CreateCustomCommand(string id, StringGridRow row, AdvSettingDataManager dataManager, ref AdvCommand command)
        {
            switch (id)
            {
                // Every Text row is replaced by RevolveAdvVoice, which keeps normal text display
                // and adds voice playback.
                case "Text":
                    command = new RevolveAdvVoice(row, dataManager);
                    break;
                case RevolveAdvCueSheet:
                    // Passed by ref so the constructor can create the list the first time and add
                    // to it during parsing.
                    command = new RevolveAdvCueSheet(row, ref listCuesheet);
                    break;
                case "Se":
                    command = new RevolveSE(row);
                    break;
                case "Bgm":
                    command = new RevolveBGM(row);
                    break;
                case BattleBgm:
                    command = new RevolveBattleBGM(row);
                    break;
                case "Ambience":
                    command = new RevolveAmbience(row);
                    break;
                case "StopBgm":
                    command = new RevolveStopBGM(row);
                    break;
                case "StopSe":
                    command = new RevolveStopSE(row);
                    break;
                case "StopAmbience":
                    command = new StopAmbience(row);
                    break;
                case "TelopIn":
                    command = new AdvCommandTelopIn(row, storyFrame);
                    break;
                case "TelopOut":
                    command = new AdvCommandTelopOut(row, storyFrame);
                    break;
                case "Pulse":
                    command = new AdvCommandPulse(row);
                    break;
                case "CharaAppearIn":
                    command = new AdvCommandCharaAppearIn(row, charaAppear);
                    break;
                case "CharaAppearOut":
                    command = new AdvCommandCharaAppearOut(row, charaAppear);
                    break;
                case "TutorialWindowOpen":
                    command = new AdvTutorialWindow(row);
                    break;
                case "EndScenario":
                    // Takes a copy of the collected cue sheets and clears the shared list, so the
                    // next scenario starts with an empty one.
                    command = new RevolveAdvCueSheetUnload(row, ref listCuesheet);
                    break;
            }
        }
    }
}
