/*
 * Top-screen menu that opens the takeover dialog, the cache-clear dialog, or a support page in a
 * web view. Its data, a server-stop flag and a service end time, arrives through
 * SetReceivableData. The flag hides the takeover button when the dialog is shown, and the end time
 * is forwarded to the takeover dialog. While the web view is open it holds an input guard, which
 * its close callback releases.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UniRx;
using UniRx.Triggers;

public class TopMenuDialogData : ReceivableDataBase
{
    public bool isServerStop;
    public string serviceEndTime;
}

public class TopMenuDialog : DialogPresenter, IBackButton, IDataReceiver
{
    [SerializeField]
    private Button _cancel;
    [SerializeField]
    private Button _takeover;
    [SerializeField]
    private Button _cacheclear;
    [SerializeField]
    private Button _contact;

    [SerializeField]
    private GameObject _webviewProto;

    private bool isServerStop;
    private string serviceEndTime;

    private void Start()
    {
        _cancel.OnClickAsObservable()
            .Subscribe(_ => OnCancel())
            .AddTo(gameObject);
        _takeover.OnClickAsObservable()
            .Subscribe(_ => UIManager.Instance.ShowDialog(Dialog.TopTakeover, new TopTakeoverDialogData { serviceEndTime = serviceEndTime }))
            .AddTo(gameObject);
        _cacheclear.OnClickAsObservable()
            .Subscribe(_ => UIManager.Instance.ShowDialog(Dialog.TopCacheClear, null))
            .AddTo(gameObject);
        _contact.OnClickAsObservable()
            .Subscribe(_ => {
                var model = SystemInfo.deviceModel;
                // Each query value is escaped with EscapeDataString, including the stored player
                // ID, which is empty when unset.
                var url = $"https://support.example/webview/support/?user_id={System.Uri.EscapeDataString(PlayerPrefs.GetString("prefix_playerprefs_playerid", string.Empty))}&app_version={System.Uri.EscapeDataString(Application.version)}&device_model={System.Uri.EscapeDataString(model)}&os={System.Uri.EscapeDataString(SystemInfo.operatingSystem)}";
                OpenWebView(url);
            })
            .AddTo(gameObject);
    }

    private void OpenWebView(string url)
    {
        var instance = Instantiate(_webviewProto);
        var webview = instance.GetComponentInChildren<UniWebView>();
        // The guard is released only in OnShouldClose, so input on this dialog stays blocked while
        // the page is open.
        var disposable = GetGuardDisposable();
        webview.OnShouldClose += view =>
        {
            Destroy(instance);
            disposable.Dispose();
            // Returning true lets the web view close.
            return true;
        };
        webview.Load(url);
        webview.Show();
    }

    protected override void OnShowStart()
    {
        // Relies on SetReceivableData having run before the dialog is shown.
        _takeover.gameObject.SetActive(!isServerStop);
    }

    private void OnCancel()
    {
        _decisionType = DecisionType.No;
        UIManager.Instance.HideDialog();
    }

    void IBackButton.OnBack()
    {
        OnCancel();
    }

    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        // data must be a TopMenuDialogData; for any other type or null, the as-cast yields null
        // and the field access throws.
        isServerStop = (data as TopMenuDialogData).isServerStop;
        serviceEndTime = (data as TopMenuDialogData).serviceEndTime;
    }
}
