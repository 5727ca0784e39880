using System;
using System.Collections;
using UnityEngine.Networking;
using Utf8Json;

/// <summary>
/// Holds the master tables, loaded in one file from the storage server.
/// </summary>
public class MasterDataRepository : SingletonMonoBehaviour<MasterDataRepository>
{
    public MasterDataModel master;

    // Kept across scenes: the title loads the tables that Home and the other scenes read.
    protected override void Awake()
    {
        base.Awake();

        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Loads every master table; on a failed download, errorCallback gets the error and master
    /// stays as it was.
    /// </summary>
    public IEnumerator MasterDataLoadAll(Action<string> errorCallback = null)
    {
        using (UnityWebRequest req = UnityWebRequest.Get(Configs.STRAGE_URI + "Master/master.json"))
        {
            yield return req.SendWebRequest();
            if (!string.IsNullOrEmpty(req.error))
            {
                if (errorCallback != null)
                {
                    errorCallback(req.error);
                }
                yield break;
            }
            master = JsonSerializer.Deserialize<MasterDataModel>(req.downloadHandler.text);
        }
    }
}
