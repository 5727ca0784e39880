/*
 * Script commands that play or stop background music through the CRI sound player. Each also
 * records in the user repository which music is playing in the scenario.
 */
using Assets;
using UnityEngine;

namespace Utage
{
    class RevolveBGM : AdvCommand
    {
        public RevolveBGM(StringGridRow row) : base(row)
        {
        }

        public override void DoCommand(AdvEngine engine)
        {
            string bgmFile = ParseCell<string>(AdvColumnName.Storage);

            SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlayBgm(bgmFile, true);
            // Plain story music clears the stored value, while battle music keeps its file name.
            SingletonMonoBehaviour<UserDataRepository>.Instance.AdvPlayingBgm = string.Empty;
        }
    }

    class RevolveBattleBGM : AdvCommand
    {
        public RevolveBattleBGM(StringGridRow row) : base(row)
        {
        }

        public override void DoCommand(AdvEngine engine)
        {
            var bgmFile = ParseCell<string>(AdvColumnName.Storage);

            SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlayBgm(bgmFile, true);
            // Stores the battle music file name in the user repository.
            SingletonMonoBehaviour<UserDataRepository>.Instance.AdvPlayingBgm = bgmFile;
        }
    }

    class RevolveStopBGM : AdvCommand
    {
        public RevolveStopBGM(StringGridRow row) : base(row)
        {
            Debug.Log("new StopAmbience");
        }

        public override void DoCommand(AdvEngine engine)
        {
            // Stops the background music. The row's columns are not read.
            SingletonMonoBehaviour<CRISoundPlayer>.Instance.BGMStop();
        }
    }
}
