using System;
using UnityEngine;

/// <summary>
/// Server addresses and build switches. The addresses come from the settings GAME_API_URI,
/// GAME_STORAGE_URI and GAME_STORE_URI; each defaults to the local server on 127.0.0.1.
/// </summary>
public static class Configs
{
    /// <summary>
    /// API base; ends with "/" so request paths join onto it.
    /// </summary>
    public static string URI => Setting("GAME_API_URI", "http://127.0.0.1:8790/api/");

    /// <summary>
    /// Storage base for textures, sound, asset bundles, scenarios and master data; ends with "/".
    /// </summary>
    public static string STRAGE_URI => Setting("GAME_STORAGE_URI", "http://127.0.0.1:8790/storage/");

    /// <summary>
    /// Store page opened by the forced-update dialog.
    /// </summary>
    public static string GetStoreUrl => Setting("GAME_STORE_URI", "http://127.0.0.1:8790/store/");

    /// <summary>
    /// Development build switch. Nothing in the program sets it.
    /// </summary>
    public static bool IsDevelop = false;

    /// <summary>
    /// A portrait screen taller than 2:1 (iPhone X and later).
    /// </summary>
    public static bool IS_TALL_DISPLAY => (float)Screen.height / Screen.width > 2f;

    private static string Setting(string name, string defaultValue)
    {
        var value = Environment.GetEnvironmentVariable(name);
        return string.IsNullOrEmpty(value) ? defaultValue : value;
    }
}
