/*
 * After the user confirms, clears the HTTP cache, local sound files, cached master files, the
 * asset bundle directory and two PlayerPrefs keys, then reports success or failure in a
 * single-button dialog. The coroutine holds the input guard and loading indicator while deleting.
 * It waits for the HTTP cache clear thread to finish and for Unity's cache to be ready before
 * touching files. Any exception from the file steps is caught and only selects the failure text.
 */
using System;
using System.Collections;
using BestHTTP.Caching;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

public class TopCacheClearDialog : DialogPresenter, IBackButton
{
    [SerializeField]
    private Button _cancel;
    [SerializeField]
    private Button _submit;

    private void Start()
    {
        _cancel.OnClickAsObservable()
            .Subscribe(_ => OnCancel())
            .AddTo(gameObject);
        // Started on UIManager, so the coroutine keeps running even if this dialog's object is
        // disabled or destroyed.
        _submit.OnClickAsObservable()
            .Subscribe(_ => UIManager.Instance.StartCoroutine(OnSubmitTask()))
            .AddTo(gameObject);
    }

    private void OnCancel()
    {
        _decisionType = DecisionType.No;
        UIManager.Instance.HideDialog();
    }

    private IEnumerator OnSubmitTask()
    {
        Exception error = null;
        using (GetGuardDisposable())
        using (LoadingManager.Instance.GetLoadingDisposable())
        {
            HTTPCacheService.BeginClear();
            yield return new WaitForSeconds(1.0f);
            yield return new WaitUntil(() => HTTPCacheService.InClearThread == false);
            while (UnityEngine.Caching.ready == false)
            {
                yield return null;
            }

            try
            {
                // Only files directly in the sound and master directories are removed; their
                // subdirectories stay. The asset bundle directory is deleted recursively. An
                // exception at any step skips the remaining steps, including the PlayerPrefs
                // deletions.
                DeleteCacheFiles(Assets.CRISoundPlayer.LocalSoundDirectory);

                var masterCacheDirPath = Path.Combine(Application.persistentDataPath, "Master/");
                DeleteCacheFiles(masterCacheDirPath);

                var assetBundleDirPath = Path.Combine(Application.persistentDataPath, "AssetBundle/");
                DeleteCacheDirectory(assetBundleDirPath);

                PlayerPrefs.DeleteKey("prefix_playerprefs_birthday");
                PlayerPrefs.DeleteKey("Patch");
            }
            catch (Exception ex)
            {
                error = ex;
            }
        }

        var dialogText = error == null ? LangaugeManager.Instance.LocalizeText("DialogText_CacheClear_Success") : LangaugeManager.Instance.LocalizeText("DialogText_CacheClear_Failed");
        var dialog = UIManager.Instance.ShowDialog(Dialog.Single, new SingleDialogData { text = dialogText });
        yield return dialog.WaitForDecide();

        // The first hide closes the result dialog and the second closes this one; the decision is
        // set to Yes between them.
        UIManager.Instance.HideDialog();
        _decisionType = DecisionType.Yes;
        UIManager.Instance.HideDialog();
    }

    private void DeleteCacheFiles(string path)
    {
        DirectoryInfo di = new DirectoryInfo(path);
        // If the directory does not exist, GetFiles throws DirectoryNotFoundException, which lands
        // in the caller's catch.
        foreach (FileInfo file in di.GetFiles())
        {
            file.Delete();
        }
    }

    private void DeleteCacheDirectory(string path)
    {
        Directory.Delete(path, true);
    }

    void IBackButton.OnBack()
    {
        OnCancel();
    }
}
