/*
 * Keeps app-wide settings: the server and compression choices, a one-time start of HTTP cache
 * maintenance, and a larger drag threshold for UI input.
 */
using System;
using BestHTTP.Caching;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class ApplicationSettings : SingletonMonoBehaviour<ApplicationSettings>
{
    public ConnectServerType ConnectServer = ConnectServerType.Develop;

    public CompressType Compress;

    private static bool _isInitialized;

    protected override void Awake()
    {
        base.Awake();
        // The static flag means cache maintenance starts once per process, even when another
        // instance runs Awake.
        if (!_isInitialized)
        {
            _isInitialized = true;
            // Maintenance drops cache entries older than 365 days and caps the cache at
            // 322122547200 bytes (300 GiB).
            HTTPCacheService.BeginMaintainence(
                new HTTPCacheMaintananceParams(
                    TimeSpan.FromDays(365),
                    322122547200));
        }
    }

    void Start()
    {
        // A drag is recognised only after the pointer moves 50 pixels, so small movements still
        // count as clicks.
        EventSystem.current.pixelDragThreshold = 50;
    }
}
