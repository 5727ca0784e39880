using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Downloads the asset-bundle patch with its progress, then loads the Home scene. A failed
/// download shows its message and returns to the title.
/// </summary>
public class LoadingPage : PagePresenter
{
    /// <summary>
    /// Images of the tips shown while loading; TipsItem picks one by its element index.
    /// </summary>
    public Sprite[] _tipsSprites;

    [SerializeField]
    private ItemScrollView _tips;

    [SerializeField]
    private Slider _slider;

    [SerializeField]
    private Text _progress;

    protected override void OnShowStart()
    {
        base.OnShowStart();

        _tips.CreateElements(_tipsSprites.Length);
        Report(0f);
    }

    protected override void OnShowComplete()
    {
        base.OnShowComplete();

        StartCoroutine(DownloadTask());
    }

    private void Report(float value)
    {
        _slider.value = value;
        // Value is a 0 to 1 fraction; 0.25 is shown as "25%".
        _progress.text = string.Format("{0}%", Mathf.FloorToInt(value * 100));
    }

    private IEnumerator DownloadTask()
    {
        string error = null;
        yield return AssetBundleManager.Instance.Download(new Progress<float>(Report), false, message => error = message);

        if (error != null)
        {
            yield return ChangeSceneTitle(error);
            yield break;
        }

        OnDownloaded();
    }

    protected virtual void OnDownloaded()
    {
        SceneManager.LoadScene(Scene.Home.ToString());
    }
}
