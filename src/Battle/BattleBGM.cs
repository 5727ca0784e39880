using Assets;

namespace Battle
{
    public static class BattleBGM
    {
        // src names no battle track of its own; the multi battle BGM stands in as the normal one.
        const string NormalBgm = "BGM_22";

        /// <summary>
        /// A lesson keeps the lesson BGM that SoloLessonPage started; a story battle plays the track
        /// its scenario recorded (RevolveBattleBGM); any other battle plays the normal BGM.
        /// </summary>
        public static void PlayNormalBGM()
        {
            if (SingletonMonoBehaviour<BattleManager>.Instance.IsLesson)
            {
                return;
            }
            var bgm = SingletonMonoBehaviour<UserDataRepository>.Instance.AdvPlayingBgm;
            SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlayBgm(string.IsNullOrEmpty(bgm) ? NormalBgm : bgm, true);
        }
    }
}
