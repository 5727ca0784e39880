// Stand-in for BestHTTP's cache service: the cache folder under the data folder, cleared and trimmed on a pool thread.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP.Caching
{
    public sealed class HTTPCacheMaintananceParams
    {
        public HTTPCacheMaintananceParams(TimeSpan deleteOlder, ulong maxCacheSize) { DeleteOlder = deleteOlder; MaxCacheSize = maxCacheSize; }
        public TimeSpan DeleteOlder { get; }
        public ulong MaxCacheSize { get; }
    }

    public static class HTTPCacheService
    {
        private static volatile bool _inClearThread;
        public static bool InClearThread => _inClearThread;
        private static string CacheFolder => Path.Combine(Application.persistentDataPath, "HTTPCache");

        public static void BeginClear()
        {
            if (_inClearThread) return;
            _inClearThread = true;
            var folder = CacheFolder;
            Task.Run(() =>
            {
                try { if (Directory.Exists(folder)) Directory.Delete(folder, true); }
                finally { _inClearThread = false; }
            });
        }

        /// <summary>Deletes entries older than DeleteOlder, then the oldest until the folder fits MaxCacheSize.</summary>
        public static void BeginMaintainence(HTTPCacheMaintananceParams maintananceParam)
        {
            var folder = CacheFolder;
            Task.Run(() =>
            {
                if (!Directory.Exists(folder)) return;
                var files = new DirectoryInfo(folder).GetFiles("*", SearchOption.AllDirectories).OrderBy(f => f.LastAccessTimeUtc).ToList();
                var size = files.Aggregate(0UL, (sum, f) => sum + (ulong)f.Length);
                foreach (var f in files)
                {
                    if (DateTime.UtcNow - f.LastAccessTimeUtc < maintananceParam.DeleteOlder && size <= maintananceParam.MaxCacheSize) continue;
                    size -= (ulong)f.Length;
                    f.Delete();
                }
            });
        }
    }
}
