/*
 * Shows the notifications of one category as a scrolling list of item prefabs. SetReceivableData
 * stores the category, and OnShowStart starts DisplayTask only while the refresh flag is set.
 * DisplayTask builds the query URI, stores the parsed response in a repository field and then
 * creates one item per entry. Cancel and back both destroy the items and set the flag again, so
 * the next show downloads fresh data. Ids of notifications opened through DisplayHtml are kept as
 * JSON in PlayerPrefs and read back in Start.
 */
using BestHTTP;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class NotificationDialog : DialogPresenter, IBackButton, IDataReceiver
{
    [SerializeField]
    private Button _cancel;
    [SerializeField]
    private GameObject _webViewCanvasProto;
    [SerializeField]
    private GameObject _proto;

    [SerializeField]
    private GameObject _scrollParent;

    private int _categoryCache;

    /// <summary>
    /// True until a list has been loaded, so showing the dialog again without closing it does not
    /// download or duplicate the items.
    /// </summary>
    private bool isRefresh = true;
    public List<int> idList = new List<int>();

    List<GameObject> listProto = new List<GameObject>();

    private void Start()
    {
        // A missing or empty PlayerPrefs entry gives an empty list; otherwise the stored NewsList
        // JSON is parsed and its IdList reused.
        idList = string.IsNullOrEmpty(PlayerPrefs.GetString("OpenNewsID", string.Empty)) ? new List<int>() : JsonUtility.FromJson<NewsList>(PlayerPrefs.GetString("OpenNewsID", string.Empty)).IdList;
        _cancel.OnClickAsObservable().Subscribe(_ =>
        {
            OnCancel();
        }).AddTo(gameObject);
    }

    private void OnCancel()
    {
        ClearListView();
        // Set again so the next OnShowStart downloads fresh data into the now emptied list.
        isRefresh = true;
        SingletonMonoBehaviour<LoadingManager>.Instance.CancelInvoke();
        _decisionType = DecisionType.No;
        SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
    }

    /// <summary>
    /// Pairs are joined as key=value with "&amp;" in insertion order, and values are not escaped.
    /// For example, category "0" on the Product server without idOnly gives the query
    /// dete_limit=1&amp;table_name=revolve_tron&amp;platform=2&amp;category=0&amp;status=1&amp;is_note=1.
    /// </summary>
    public static string GetNotificationUri(string category, bool idOnly = false)
    {
        var param = new Dictionary<string, string>();
        param.Add("dete_limit", "1");
        param.Add("table_name", "revolve_tron");
        param.Add("platform", GetPlatform());
        param.Add("category", category);

        // Examination and Product send status 1; Develop, Staging and any other server type send
        // status 2.
        switch (SingletonMonoBehaviour<ApplicationSettings>.Instance.ConnectServer)
        {
            case ConnectServerType.Examination:
            case ConnectServerType.Product:
                param.Add("status", "1");
                break;
            case ConnectServerType.Develop:
            case ConnectServerType.Staging:
            default:
                param.Add("status", "2");
                break;
        }

        param.Add("is_note", "1");

        // With idOnly the query also asks for only the id column.
        if (idOnly)
        {
            param.Add("columns", "id");
        }

        return "https://notifications.example/prod?" + string.Join("&", param.Select(x => string.Format("{0}={1}", x.Key, x.Value)).ToArray());
    }

    private static string GetPlatform()
    {
        return "2";
    }

    private IEnumerator DisplayTask()
    {
        // The guard and loading scopes end once the request has completed, before the list items
        // are built.
        using (GetGuardDisposable())
        {
            using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable())
            {
                var www = new HTTPRequest(new System.Uri(GetNotificationUri(_categoryCache.ToString())),
                    (request, response) =>
                    {
                        switch (request.State)
                        {
                            case HTTPRequestStates.Finished:
                                // A finished request with status 400 or above, like an error,
                                // abort or timeout, leaves the repository value as it was, and the
                                // loop below then renders that earlier value.
                                if (response.StatusCode < 400)
                                {
                                    // The body is wrapped in an object under a "list" key because
                                    // JsonUtility cannot parse a top-level JSON array.
                                    var jsonData = "{ \"list\": " + response.DataAsText + " }";
                                    SingletonMonoBehaviour<UserDataRepository>.Instance.displayingNotifications = JsonUtility.FromJson<TronResponse>(jsonData);
                                }
                                break;
                            case HTTPRequestStates.Error:
                            case HTTPRequestStates.Aborted:
                            case HTTPRequestStates.TimedOut:
                            case HTTPRequestStates.ConnectionTimedOut:
                            default:
                                break;
                        }
                    });
                www.Send();
                // Yielding the request suspends the coroutine until the request ends.
                yield return www;
            }
        }

        foreach (var data in SingletonMonoBehaviour<UserDataRepository>.Instance.displayingNotifications.list)
        {
            var proto = Instantiate(_proto);
            // Scale and position are reset after reparenting so that every item sits at unit scale
            // under the scroll parent.
            proto.transform.SetParent(_scrollParent.transform);
            proto.transform.localScale = UnityEngine.Vector3.one;
            proto.transform.localPosition = UnityEngine.Vector3.zero;
            proto.SetActive(true);
            // Each item is tracked in listProto so that ClearListView can destroy it later.
            listProto.Add(proto);
            proto.GetComponent<NotificationItem>().UpdateContent(data);
        }
    }

    private void ClearListView()
    {
        // Destroys every created item and empties the tracking list, so the next load starts from
        // an empty view.
        for (int i = 0; i < listProto.Count; i++)
        { 
            Destroy(listProto[i]);
        }

        listProto.Clear();
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();

        if (isRefresh)
        {
            StartCoroutine(DisplayTask());
            isRefresh = false;
        }
    }

    void IBackButton.OnBack()
    {
        OnCancel();
    }

    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        _categoryCache = (data as NotificationDialogData).categoty;
    }

    /// <summary>
    /// NotificationDialog内で完結させる場合に使用する
    /// </summary>
    public void DisplayHtml(TronModel model)
    {
        // Only an id not yet in the list is added, so the list holds no duplicates and PlayerPrefs
        // is rewritten only when a new id appears.
        if(idList.Contains(model.id) == false)
        {
            idList.Add(model.id);
            NewsList list = new NewsList();
            list.IdList = idList;
            PlayerPrefs.SetString("OpenNewsID",JsonUtility.ToJson(list));
        }

        SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.WebView,new WebViewDialogData(){ title = model.title, body = model.body});
    }
}
