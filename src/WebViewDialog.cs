/*
 * Shows either a URL or an HTML body in a UniWebView placed over a reference rect, with a title
 * from the received data. On show, a non-empty URL is loaded directly. Otherwise the title and
 * body are wrapped in a minimal HTML page, written to index.html under persistent data, and loaded
 * from there. Cancel, back, the web view's own close request and the optional submit button all
 * hide and destroy the view before hiding the dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using UniRx;
using UniRx.Triggers;

public class WebViewDialogData : ReceivableDataBase
{
    public string title;
    public string body;
    public string url;
}

public class WebViewDialog : DialogPresenter, IBackButton, IDataReceiver
{
    [SerializeField]
    private Text        _title;
    [SerializeField]
    private Button      _cancel;
    [SerializeField]
    private Button      _submit;
    [SerializeField]
    private RectTransform _reference;

    /// <summary>
    /// Set by SetReceivableData, which must run before OnShowStart reads it.
    /// </summary>
    private WebViewDialogData _dataCache;

    private GameObject _webViewObjectCache;

    private UniWebView _webViewCache;

    private void Start()
    {
        _cancel.OnClickAsObservable()
            .Subscribe(_ => OnCancel())
            .AddTo(gameObject);

        if (_submit != null)
        {
            _submit.OnClickAsObservable()
                .Subscribe(_ => 
                {
                    if (_webViewCache != null)
                    {
                        _webViewCache.Hide();
                        DestroyImmediate(_webViewObjectCache);
                        // Nulling the cache stops another close path from hiding or destroying the
                        // view a second time.
                        _webViewCache = null;
                    }
                    UIManager.Instance.HideDialog();
                    _decisionType = DecisionType.Yes;
                })
                .AddTo(gameObject);
        }
    }

    private void OnCancel()
    {
        _decisionType = DecisionType.No;
        if (_webViewCache != null)
        {
            _webViewCache.Hide();
            DestroyImmediate(_webViewObjectCache);
            _webViewCache = null;
        }
        UIManager.Instance.HideDialog();
    }

    private void DisplayHtml(string title, string body)
    {
        // Title and body are inserted unescaped, so the body can carry markup.
        var html = string.Format("<!DOCTYPE html><head><meta charset = \"utf-8\"/><title>{0}</title></head><body>{1}</body>", title, body);
        Debug.Log(html);

        var fileName = Application.persistentDataPath + "/index.html";
        // If the write fails, the error is logged and no web view is created.
        try {
            using (var writer = new StreamWriter(fileName, false)) {
                writer.Write(html);
                writer.Flush();
                writer.Close();
            }
        }
        catch( System.Exception e ){
            Debug.Log(e.Message);
            return;
        }

        // Every HTML display loads the same file, overwritten with the latest body.
        string url = UniWebViewHelper.PersistentDataURLForPath("index.html");
        DisplayUrl(title, url);
    }

    private void DisplayUrl(string title, string url)
    {
        _title.text = title;

        _webViewObjectCache = new GameObject("UniWebView");
        _webViewCache = _webViewObjectCache.AddComponent<UniWebView>();
        // The web view's frame follows the reference rect.
        _webViewCache.ReferenceRectTransform = _reference;
        _webViewCache.Load(url);
        _webViewCache.SetWindowUserResizeEnabled(true); // Enable window resizing, the web view will be resized when device orientation has changed.
        // Closing from inside the web view runs the cancel path, so the decision becomes No.
        _webViewCache.OnShouldClose += _ =>
        {
            OnCancel();
            return true;
        };

        _webViewCache.Show();
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();
        // When both are set, the URL takes precedence over the body.
        if (!string.IsNullOrEmpty(_dataCache.url))
        {
            DisplayUrl(_dataCache.title, _dataCache.url);
        }
        else
        {
            DisplayHtml(_dataCache.title, _dataCache.body);
        }
    }


    void IBackButton.OnBack()
    {
        OnCancel();
    }

    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        _dataCache = data as WebViewDialogData;
    }
}
