using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class SingleDialogData : ReceivableDataBase
{
    public string text;
    public int errorCode;
}

public class SingleDialog : DialogPresenter, IBackButton, IDataReceiver
{

    [SerializeField]
    private Text _content;
    [SerializeField]
    private Button _cancel;
    [SerializeField]
    private Button _mNews;
    [SerializeField]
    private Button mContact;
    [SerializeField]
    private Button _mClose;
    [SerializeField]
    private GameObject _webviewProto;

    private SingleDialogData _data;

    bool isUpdate;

    private bool selfCloseFLG = false;

    private void Start()
    {
        _cancel.OnClickAsObservable().Subscribe(_ =>
        {
            OnCancel();
        }).AddTo(gameObject);

        if(_mNews != null){
            _mNews.OnClickAsObservable().Subscribe(_ =>
            {
                SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.Notification, new NotificationDialogData() { categoty = 0 }); //ニュースボタン押下時の処理
            }).AddTo(gameObject);
        }

        if (mContact != null) {
            mContact.OnClickAsObservable().Subscribe(_ =>
            {
                var deviceModel = ""; 
                #if UNITY_EDITOR
                //エディタ上の処理
                deviceModel = "";
                #elif UNITY_ANDROID
                AndroidJavaClass jc = new AndroidJavaClass("android.os.Build");
                deviceModel = jc.GetStatic<string>("MODEL");
                #elif UNITY_IPHONE
                deviceModel = SystemInfo.deviceModel;
                #endif
                var url = string.Format("http://support.example/webview/support/?user_id={0}&app_version={1}&device_model={2}&os={3}", SingletonMonoBehaviour<UserDataRepository>.Instance.common.PlayerId, System.Uri.EscapeDataString(Application.version), System.Uri.EscapeDataString(deviceModel), System.Uri.EscapeDataString(SystemInfo.operatingSystem));

                OpenWebView(url);
            }).AddTo(gameObject);
        }


        if (_mClose != null) {
            _mClose.OnClickAsObservable().Subscribe(_ =>
            {
                OnCancel();
            }).AddTo(gameObject);
        }
    }

    private void OnCancel()
    {
        if (isUpdate)
        {
            Application.OpenURL(Configs.GetStoreUrl);
        }
        _decisionType = DecisionType.No;

        if (selfCloseFLG) {
            SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
            selfCloseFLG = false;
        }
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();

        isUpdate = false;

        string _key = "";
        GameObject _object = null;

        switch (_data.errorCode)
        {
            case 998://お知らせあり
                isUpdate = true;
                _content.text = _data.text.Replace("\\n", "\n");

                _key = "Maintenance";
                _object = GetGameObject(_key);
                if (_object != null) {
                    _object.SetActive(false);
                }                
                break;
            case 999:
                _key = "Maintenance";
                _object = GetGameObject(_key);
                if (_object != null) {
                    _object.SetActive(true);

                    _key = "Maintenance/mContentText";
                    Text _text = GetComponent<Text>(_key);
                    _text.text = _data.text.Replace("\\n", "\n");

                } else {
                    _content.text = _data.text.Replace("\\n", "\n");
                }                
                break;
            default:
                _content.text = _data.text.Replace("\\n", "\n");
                _key = "Maintenance";
                _object = GetGameObject(_key);
                if (_object != null) {
                    _object.SetActive(false);
                }
                break;
        }
    }

    private void OpenWebView(string url)
    {
        var _webView = Instantiate(_webviewProto);

        var webView = _webView.GetComponentInChildren<UniWebView>();
        var guard = GetGuardDisposable();

        webView.OnShouldClose += (view) =>
        {
            Destroy(_webView);
            guard.Dispose();
            return true;
        };
        webView.Load(url);
        webView.Show(false);
    }

    void IBackButton.OnBack()
    {
        OnCancel();
    }

    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        _data = data as SingleDialogData;
    }

    private System.Collections.Generic.Dictionary<string, GameObject> dicObject = new System.Collections.Generic.Dictionary<string, GameObject>();
    private System.Collections.Generic.Dictionary<string, Text> dicText = new System.Collections.Generic.Dictionary<string, Text>();
    private System.Collections.Generic.Dictionary<string, Button> dicButton = new System.Collections.Generic.Dictionary<string, Button>();

    public T GetComponent<T>(string _key)
    {
        GameObject _object = GetGameObject(_key);
        if (_object != null)
        {
            return _object.GetComponent<T>();
        }
        return default(T);
    }

    public GameObject GetGameObject(string _key)
    {
        GameObject _object = null;
        if (!dicObject.TryGetValue(_key, out _object))
        {
            Transform _transform = this.transform.Find(_key);
            if (_transform != null)
            {
                _object = _transform.gameObject;
                dicObject[_key] = _object;
            }
        }
        return _object;
    }

    public void SetSelfCloseFLG(bool flg) {
        selfCloseFLG = flg;
    }
}
