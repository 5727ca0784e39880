/*
 * A Text command that also plays a voice. It does the normal text step first, then plays the cue
 * named in the row's RevolveAdvVoice column from the cue sheet most recently set by
 * RevolveAdvCueSheet.
 */
using Utage;
using Assets;

namespace Utage
{
    /// <summary>
    /// Overview:ADVディレクターにCRI関連機能セットする
    ///	Motive:AdvCommandTextもcopy元も修正したくない。
    ///	Exp:UTAGEにカスタム命令を実装したい時に利用して下さい。
    /// </summary>
    class RevolveAdvVoice : AdvCommandText
    {
        /// <summary>
        /// CRI用のキューネーム
        /// </summary>
        string criCue;

        /// <summary>
        /// コマンド初期化
        /// </summary>
        public RevolveAdvVoice(StringGridRow row, AdvSettingDataManager dataManager) : base(row, dataManager)
        {
            // Read once at parse time. An empty cell means the line plays no voice.
            criCue = CRIParseCell(ExternalAdvCustomCommand.RevolveAdvVoice);
        }

        /// <summary>
        /// 実行
        /// </summary>
        public override void DoCommand(AdvEngine engine)
        {
            base.DoCommand(engine);

            // ボイス再生
            if (!string.IsNullOrEmpty(criCue))
            {
                // Stops any voice still playing, so lines don't overlap.
                SingletonMonoBehaviour<CRISoundPlayer>.Instance.StopListVoice();
                SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlayVoiceAsObservable(criCue, RevolveAdvCueSheet.cueSheet);
            }
        }

        /// <summary>
        /// 指定したセルの文字列を返します
        /// </summary>
        public string CRIParseCell(string name)
        {
            string value;
            RowData.TryParseCell(name, out value);
            return value;
        }
    }
}
