/*
 * Cue-sheet loading and unloading commands for the CRI sound player. RevolveAdvCueSheet registers
 * its sheet when the row is parsed and adds the resolved name to a shared list. When it runs, it
 * sets the static path that voice lines use. RevolveAdvCueSheetUnload takes over that list and
 * unloads each sheet when it runs.
 */
using System.Collections.Generic;
using Assets;
using UnityEngine;

namespace Utage
{
    /// <summary>
    /// Overview:ADVディレクターにCRI関連機能セットする
    ///	Motive:AdvCommandTextもcopy元も修正したくない。
    ///	Exp:UTAGEにカスタム命令を実装したい時に利用して下さい。
    /// </summary>
    [AddComponentMenu("Utage/ADV/Revolve/RevolveAdvVoice")]
    public class RevolveAdvCueSheet : AdvCommand
    {
        /// <summary>
        /// Shared with RevolveAdvVoice. It holds the path set by the most recently run cue-sheet
        /// command.
        /// </summary>
        public static string cueSheet;

        private string cuesheet;

        /// <summary>
        /// 設定するキューシート名を
        /// Text列のAJ列に
        ///  例)RevolvePhase1
        /// 入れてください
        /// </summary>
        /// <param name="row"></param>
        /// <param name="listCuesheet"></param>
        public RevolveAdvCueSheet(StringGridRow row, ref List<string> listCuesheet) : base(row)
        {
            // Runs at parse time, so the sheet is added before the scenario plays.
            cuesheet = NoErrorParseCell(AdvColumnName.Text);

            if (string.IsNullOrEmpty(cuesheet))
            {
                // An empty Text cell logs an error and records nothing.
                Debug.LogError("キューシート名をTextのカラムに入れてください");
            }
            else
            {
                SingletonMonoBehaviour<CRISoundPlayer>.Instance.ADVCueAdd(cuesheet);

                if (listCuesheet == null)
                {
                    listCuesheet = new List<string>();
                }
                listCuesheet.Add(SingletonMonoBehaviour<CRISoundPlayer>.Instance.GetADVCueSheetName(cuesheet));
            }
        }

        /// <summary>
        /// TryParseCell lets an empty or missing cell come back as a value for the check above to
        /// handle, instead of raising an error.
        /// </summary>
        private string NoErrorParseCell(AdvColumnName name)
        {
            string value;
            RowData.TryParseCell(name.ToString(), out value);
            return value;
        }

        public override void DoCommand(AdvEngine engine)
        {
            cuesheet = ParseCell<string>(AdvColumnName.Text);
            // Joins the local sound directory with the sheet name taken from the Text column.
            cueSheet = System.IO.Path.Combine(CRISoundPlayer.LocalSoundDirectory, cuesheet);
        }
    }

    /// <summary>
    /// Overview:ADVディレクターにCRI関連機能セットする
    ///	Motive:AdvCommandTextもcopy元も修正したくない。
    ///	Exp:UTAGEにカスタム命令を実装したい時に利用して下さい。
    /// </summary>
    public class RevolveAdvCueSheetUnload : AdvCommand
    {
        /// <summary>
        /// Starts empty, so a null list passed in makes DoCommand do nothing.
        /// </summary>
        private List<string> listCuesheet = new List<string>();

        /// <summary>
        /// このシナリオで使用したキューシート類をアンロードします
        /// </summary>
        /// <param name="row"></param>
        /// <param name="list">このシナリオで読み込んだキューシート類一覧</param>
        public RevolveAdvCueSheetUnload(StringGridRow row, ref List<string> list) : base(row)
        {
            if (list == null)
            {
                return;
            }

            // Copies the list before clearing it, so this command keeps its sheets while the
            // caller's list is reused.
            listCuesheet = new List<string>(list);
            list.Clear();
        }

        public override void DoCommand(AdvEngine engine)
        {
            foreach (var cuesheet in listCuesheet)
            {
                SingletonMonoBehaviour<CRISoundPlayer>.Instance.UnloadCueSeet(cuesheet);
            }
        }
    }
}
