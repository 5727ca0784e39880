/*
 * Moves an account to this device using an entered code. The coroutine first logs in as a guest
 * and compares server time with the service end time; if service has ended, it returns to the
 * title scene and closes this dialog and the menu beneath it. A nine-character code goes to the
 * serial-code endpoint, and any other length is posted as a takeover code. After a successful
 * takeover the session header is dropped, login repeats, the patch flag is cleared and the title
 * scene reloads. Server calls hold the input guard and loading indicator only while they run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UniRx;
using UniRx.Triggers;

public class TopTakeoverDialogData : ReceivableDataBase
{
    public string serviceEndTime;
}

public class TopTakeoverDialog : DialogPresenter, IBackButton, IDataReceiver
{
    [SerializeField]
    private Button _cancel;
    [SerializeField]
    private Button _submit;
    [SerializeField]
    private InputField _playerId;
    [SerializeField]
    private InputField _takeoverCode;

    private string serviceEndTime;

    private void Start()
    {
        _cancel.OnClickAsObservable()
            .Subscribe(_ => OnCancel())
            .AddTo(gameObject);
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
        // ゲストログイン
        Exception err = null;
        // A login error comes back through the callback and is rethrown, which ends the coroutine.
        yield return UserDataRepository.Instance.LoginTask(ex => err = ex);
        if (err != null)
        {
            throw err;
        }

        var serverDateTime = UserDataRepository.Instance.GetDateTime(UserDataRepository.Instance.timestamp);
        Debug.Log(serverDateTime);
        // serviceEndTime comes from TopMenuDialog's data; DateTime.Parse throws if it is null or
        // unparseable.
        var serviceEndDateTime = DateTime.Parse(serviceEndTime);
        Debug.Log(serviceEndDateTime);
        
        // Equal times count as ended.
        if (serviceEndDateTime <= serverDateTime)
        {
            yield return ChangeSceneTitle(LangaugeManager.Instance.LocalizeText("ServiceEndText"));

            UIManager.Instance.HideDialog(); // TopTakeoverDialog 閉じる
            UIManager.Instance.HideDialog(); // TopMenuDialog 閉じる

            yield break;
        }

        // Length alone chooses the endpoint: a 9-character entry goes to serialcode, while an 8-
        // or 10-character entry goes to auth/takeover.
        if (_takeoverCode.text.Length == 9)
        {
            var serialcodeApi = ObservableClient.Get<SerialcodeResponse>($"serialcode/revolve/{_takeoverCode.text}");
            using (GetGuardDisposable())
            using (LoadingManager.Instance.GetLoadingDisposable())
            {
                yield return serialcodeApi;
            }

            if (!serialcodeApi.HasError)
            {
                // Removing the session header means later requests are sent without the old
                // session ID.
                ObservableClient.headers.Remove("X-Session-Id");
                yield return ChangeSceneTitle("引き継ぎに成功しました。");
            }
            else
            {
                var dialog = UIManager.Instance.ShowDialog(Dialog.Single, new SingleDialogData { text = serialcodeApi.Error.Message, errorCode = 0 });
                yield return dialog.WaitForDecide();

                // Waits while the error dialog's decision is Yes, then hides it.
                yield return new WaitWhile(() => dialog.decisionType == DecisionType.Yes);
                UIManager.Instance.HideDialog();
            }
        }
        else
        {
            var data = new Dictionary<string, string>()
            {
                { "takeover_code", _takeoverCode.text },
            };

            var takeoverApi = ObservableClient.Post<DefaultResponse>("auth/takeover", data);
            using (GetGuardDisposable())
            using (LoadingManager.Instance.GetLoadingDisposable())
            {
                yield return takeoverApi;
            }
            // DialogHandler is yielded only after the guard and loading indicator have been
            // released.
            yield return ObservableClient.DialogHandler(takeoverApi);

            if (!takeoverApi.HasError)
            {
                // ログイン情報更新
                ObservableClient.headers.Remove("X-Session-Id");
                // err is reused from the first login; it is still null here, because a non-null
                // value would have thrown earlier.
                yield return UserDataRepository.Instance.LoginTask(ex => err = ex);
                if (err != null)
                {
                    throw err;
                }

                // リフレッシュのためにパッチしたフラグ削除
                PlayerPrefs.DeleteKey("Patch");

                // ページ更新
                SceneManager.LoadScene(Scene.Title.ToString());
            }
        }
    }

    void IBackButton.OnBack()
    {
        OnCancel();
    }

    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        // data must be a TopTakeoverDialogData, which is what TopMenuDialog passes.
        serviceEndTime = (data as TopTakeoverDialogData).serviceEndTime;
    }
}
