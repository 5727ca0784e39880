/*
 * Holds a fixed path prefix for battle model asset bundles.
 */
namespace Battle
{
    public static class BattleConfigs
    {
        /// <summary>
        /// モデルのアセットバンドルを格納するディレクトリ名
        /// </summary>
        public const string assetsDirName = "Assets/android/";
    }
}
