/*
 * Shows a titled web page in a UniWebView laid over a reference rectangle and records whether the
 * user agreed. The title and URL arrive through SetReceivableData, and OnShowStart creates and
 * loads the web view from them. The submit path and the cancel path both hide and destroy the
 * cached web view and then ask UIManager to hide the dialog. They differ only in the decision they
 * record, Yes or No.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class AgreementWebViewDialogData : ReceivableDataBase
{
    public string title;
    public string url;
}

public class AgreementWebViewDialog : DialogPresenter, IBackButton, IDataReceiver
{
    [SerializeField]
    Text _title;
    [SerializeField]
    Button _cancel;
    [SerializeField]
    Button _submit;
    [SerializeField]
    RectTransform _reference;

    private UniWebView _webViewCache;

    // ボタンにバインドされる処理
    void Start()
    {
        _cancel.OnClickAsObservable().Subscribe(_ => OnCancel()).AddTo(gameObject);
        _submit.OnClickAsObservable().Subscribe(_ =>
        {
            // The null check, followed by clearing the cache, makes a second close request skip
            // the teardown.
            if (_webViewCache != null)
            {
                _webViewCache.Hide();
                DestroyImmediate(_webViewCache);
                _webViewCache = null;
            }
            SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
            _decisionType = DecisionType.Yes;
        }).AddTo(gameObject);
    }

    /// <summary>
    /// Cancel, back and the web view's own close request all come through here, and each records
    /// No.
    /// </summary>
    void OnCancel()
    {
        _decisionType = DecisionType.No;
        if (_webViewCache != null)
        {
            _webViewCache.Hide();
            DestroyImmediate(_webViewCache);
            _webViewCache = null;
        }

        SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
    }

    private void DisplayUrl(string title, string url)
    {
        _title.text = title; ;

        // A new GameObject is created on every show. ReferenceRectTransform sizes and positions
        // the web view to match _reference.
        GameObject go = new GameObject("UniWebView");
        _webViewCache = go.AddComponent<UniWebView>();
        _webViewCache.ReferenceRectTransform = _reference;
        _webViewCache.Load(url);
        _webViewCache.SetWindowUserResizeEnabled(true);
        // Routes the web view's own close request through OnCancel so it counts as a No decision.
        // Returning true lets the close go ahead.
        _webViewCache.OnShouldClose += (webView) =>
        {
            OnCancel();
            return true;
        };
        _webViewCache.Show();
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();
        // Uses the cached data, so SetReceivableData must have received an
        // AgreementWebViewDialogData first.
        DisplayUrl(_dataCache.title, _dataCache.url);
    }

    AgreementWebViewDialogData _dataCache;
    void IBackButton.OnBack()
    {
        OnCancel();
    }

    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        _dataCache = data as AgreementWebViewDialogData;
    }
}
