// Stand-in for UniWebView 3: records the pages it would show and shows nothing (no network); closes on the device's back key.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class UniWebView : MonoBehaviour
{
    /// <summary>Every URL any web view was asked to load, oldest first.</summary>
    public static readonly List<string> LoadedUrls = new List<string>();

    public delegate bool ShouldCloseDelegate(UniWebView webView);
    public event ShouldCloseDelegate OnShouldClose;

    public RectTransform ReferenceRectTransform { get; set; }
    /// <summary>The URL last loaded, and whether the view would be on screen now.</summary>
    public string Url { get; private set; }
    public bool IsShowing { get; private set; }

    public void Load(string url)
    {
        Url = url;
        LoadedUrls.Add(url);
        Debug.Log("UniWebView.Load: " + url);
    }

    public bool Show(bool fade = false) => IsShowing = true;
    public bool Hide(bool fade = false) { IsShowing = false; return true; }
    public void SetWindowUserResizeEnabled(bool enabled) { }

    /// <summary>The device's close (its back key): OnShouldClose decides, and a view that may close goes.</summary>
    public void Close()
    {
        if (OnShouldClose != null && !OnShouldClose(this)) return;
        IsShowing = false;
        Destroy(this);
    }
}

public static class UniWebViewHelper
{
    public static string PersistentDataURLForPath(string path) => "file://" + Path.Combine(Application.persistentDataPath, path);
}
