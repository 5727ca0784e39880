/*
 * Sound-effect commands for the CRI sound player. Ambience commands are carried out as plain sound
 * effects. Requests that CRI can't carry out, such as looping or stopping a single effect, log an
 * error, and the nearest available action is taken instead.
 */
using Assets;
using UnityEngine;

namespace Utage
{
    class RevolveSE : AdvCommand
    {
        public RevolveSE(StringGridRow row) : base(row)
        {
        }

        public override void DoCommand(AdvEngine engine)
        {
            Debug.Log("Do RevolveSE");

            string seKey = ParseCell<string>(AdvColumnName.Storage);
            // Any non-empty Time cell counts as a loop request. It only logs an error, and the
            // effect still plays once.
            string loopKey = ParseCellOptional<string>(AdvColumnName.Time, null);

            // ループ設定が有った場合
            if (!string.IsNullOrEmpty(loopKey))
            {
                Debug.LogError("CRIには 単体のSEループ設定をする機能はありません。CriAtomCraftでloopのon/offを指定します");
            }

            // SEを鳴らします
            SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlaySe(seKey);
        }
    }

    class RevolveStopSE : AdvCommand
    {
        public RevolveStopSE(StringGridRow row) : base(row)
        {
            Debug.Log("new RevolveStopSE");
        }

        public override void DoCommand(AdvEngine engine)
        {
            Debug.Log("Do RevolveStopSE");

            // If a key is given, an error is logged, but every effect stops anyway.
            var seKey = ParseCellOptional<string>(AdvColumnName.Storage, null);
            if (!string.IsNullOrEmpty(seKey))
            {
                Debug.LogError("CRIには 単体のSEを止める機能はありません。すべてのSEが停止します。環境を鳴らし続けたいのであればRevolveAmbience機能追加が必要です");
            }

            // SEを止めます。
            SingletonMonoBehaviour<CRISoundPlayer>.Instance.StopSe();
        }
    }

    class RevolveAmbience : AdvCommand
    {
        public RevolveAmbience(StringGridRow row) : base(row)
        {
        }

        public override void DoCommand(AdvEngine engine)
        {
            // Logs an error each time it runs, then plays the Storage key as a normal effect.
            Debug.LogError("RevolveAmbienceはSEと同じ実装です。環境音を追加したい場合は、CriAtomCraftにAmbienceの項目を実装し、さらにプログラムの実装が必要です");

            string seKey = ParseCell<string>(AdvColumnName.Storage);
            SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlaySe(seKey);
        }
    }

    class StopAmbience : AdvCommand
    {
        public StopAmbience(StringGridRow row) : base(row)
        {
        }

        public override void DoCommand(AdvEngine engine)
        {
            Debug.LogError("StopAmbienceはSEと同じ実装です。環境音を追加したい場合は、CriAtomCraftにAmbienceの項目を実装し、さらにプログラムの実装が必要です");
            // Stops all sound effects, not only ambience.
            SingletonMonoBehaviour<CRISoundPlayer>.Instance.StopSe();
        }
    }
}
