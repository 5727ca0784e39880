using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System;
using UniRx;
using System.Linq;
using UnityEngine.Networking;
using UnityEngine.UI;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class AssetBundleManager : SingletonMonoBehaviour<AssetBundleManager>
{
    public const string AssetBundleDirName = "AssetBundle/";
    public const string PatchFile = "patch.json";
    public const string LocalPatch = "Patch";
    public const string LocalTexturePath = "Texture/";

    System.Action<bool> callback;

    string AssetBundlePath;

    // Download用
    public Dictionary<string, AssetBundle> bundleDic = new Dictionary<string, AssetBundle>();

    [Serializable]
    struct PatchModel
    {

        public string key;
        public string value;
    }

    int retryCount = 5;

    public AssetBundleManager()
    {
        AssetBundlePath = "AssetBundle/Android/";
    }


    string GetDirectory()
    {
        return System.IO.Path.Combine(Application.persistentDataPath, AssetBundleDirName);
    }

    string GetPath(string fileName)
    {
        return GetDirectory() + fileName;
    }



    // NOTE: いつもだとrefが効くみたいですが、外部のスクリプト経由だと効かない感じになっています
    //       なので、結果をobserverに入れてそのobserverを使って取得する感じにしています
    public IEnumerator Load<TImage>(IObserver<Unit> observer, string assetBundleName, ImageSize size, TImage image) where TImage : Component
    {
        yield return new WaitForEndOfFrame();

        assetBundleName = assetBundleName.ToLower();
        var assetDirectory = System.IO.Path.GetDirectoryName(assetBundleName);
        var assetName = System.IO.Path.GetFileNameWithoutExtension(assetBundleName); 
        var path = String.Empty;
        var key = string.Empty;
        if(assetBundleName.Split('/').Length >= 3)
        {
            path = assetDirectory;
            key = assetDirectory;
        }
        else
        {
            path = System.IO.Path.Combine(assetDirectory, assetName);
            key = assetDirectory + "/" + assetName;
        }
        Texture2D cache = null;
        //チュートリアル中はResources配下の画像を表示する
        if (SingletonMonoBehaviour<UserDataRepository>.Instance.common.Tutorial < 10)
        {

            if(size != ImageSize.UnSpecified)
            {
                var fname = string.Format(Path.GetFileNameWithoutExtension(assetBundleName), size.ToString()).ToLower();
                cache = Resources.Load("Texture/" + path + "/" + fname) as Texture2D;
            }
            else
            {
                cache = Resources.Load("Texture/" + path) as Texture2D;
            }
        }
        else
        {
            // Dictionaryでキャッシュしているので、初回のみロードされ
            // 再度Loadするとキャッシュを返却するようになっている
            if (!bundleDic.ContainsKey(key))
            {
                AssetBundle bundle = AssetBundle.LoadFromFile(GetPath(path));
                if (bundle != null)
                    bundleDic.Add(key, bundle);
            }

            try
            {
                AssetBundle bundle = bundleDic[key];

                if (size != ImageSize.UnSpecified)
                {
                    var fname = string.Format(Path.GetFileNameWithoutExtension(assetBundleName), size.ToString()).ToLower();
                    cache = bundle.LoadAsset<Texture2D>(fname);
                }
                else
                {
                    cache = (Texture2D)bundle.LoadAsset(Path.GetFileNameWithoutExtension(assetBundleName));
                }
            }
            catch
            {
                Debug.LogError("Load Error : Path = " + path);
                cache = new Texture2D(1, 1);
            }
        }

        SetTexture(image, cache);

        observer.OnNext(Unit.Default);
        observer.OnCompleted();
    }

    void SetTexture(Component image, Texture2D texture)
    {
        if (image is Image)
        {
            ((image as Image)).sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
        else if (image is RawImage)
        {
            ((image as RawImage)).texture = texture;
        }
        else if (image is SpriteRenderer)
        {
            ((image as SpriteRenderer)).sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
        else if (image is UI_GraphicDeform)
        {
            (image as UI_GraphicDeform).texture = texture;
        }
    }


    public IEnumerator Download(IProgress<float> inProgress = null, bool isTutorial = false, Action<string> callback = null)
    {
        SafeReport(inProgress, 0.0f);

        var localPatchList = new List<PatchModel>();
        string localAssetBundleJson = PlayerPrefs.GetString(LocalPatch);
        if (!string.IsNullOrEmpty(localAssetBundleJson))
        {
            localPatchList = JsonUtility.FromJson<Serialization<PatchModel>>(localAssetBundleJson).ToList();
        }

        string rootDirectory = string.Empty;
        var versionJsonURL = Configs.STRAGE_URI + AssetBundlePath + PatchFile + "?time=" + System.DateTime.Now.ToString("yyyyMMddHHmmss");

        var patchList = new List<PatchModel>();


        using (UnityWebRequest wwwJson = UnityWebRequest.Get(versionJsonURL))
        {
            yield return wwwJson.SendWebRequest();
            if (!string.IsNullOrEmpty(wwwJson.error))
            {
                wwwJson.Dispose();
                if (callback != null)
                {
                    var message = Configs.IsDevelop ? string.Format("「{0}」\nダウンロードに失敗しました。", PatchFile) : "ダウンロードに失敗しました。";
                    callback(message);
                }
                yield break;
            }
            //ダウンロードしたpatch.jsonを変数に格納
            patchList = JsonUtility.FromJson<Serialization<PatchModel>>(wwwJson.downloadHandler.text).ToList();
        }

        int count = 0;

        
        foreach (var patch in patchList)
        {
            count++;

            rootDirectory = patch.key.Split(new string[] { "/" }, System.StringSplitOptions.None)[0];
            string fileName = patch.key.Split(new string[] { "/" }, System.StringSplitOptions.None)[1];

            if (!IsInsideAssetDirectory(rootDirectory, fileName))
            {
                Debug.LogError("Invalid patch key : " + patch.key);
                SafeReport(inProgress, (float)count / (float)patchList.Count);
                continue;
            }

            if (!string.IsNullOrEmpty(patch.value))
            {
                // 持ってきたpatchの取得
                var latestCRC = patch.value.ToString();

                if (localPatchList.Any(l => l.key == patch.key))
                {
                    //Patchエリアから既存取得
                    var localCRC = localPatchList.Where(l => l.key == patch.key).FirstOrDefault().value;
                    if (!localCRC.Equals(latestCRC))
                    {
                        //最新バージョンではないので更新
                        var index = localPatchList.IndexOf(localPatchList.Where(a => a.key == patch.key).FirstOrDefault());
                        var setPatch = localPatchList.Where(a => a.key == patch.key).Select(data =>
                        {
                            data.key = patch.key;
                            data.value = latestCRC;
                            return data;
                        }).FirstOrDefault();
                                    
                        localPatchList[index] = setPatch;
                    }
                    else
                    {
                        //ここまで来てたら最新バージョン
                        SafeReport(inProgress, (float)count / (float)patchList.Count);
                        continue;
                    }
                }
                else
                {
                    //localPatchListに持ってきたpatchListを登録
                    PatchModel p = new PatchModel();
                    p.key = patch.key;
                    p.value = latestCRC;
                    localPatchList.Add(p);
                }
            }

            string downloadURL = Configs.STRAGE_URI + AssetBundlePath + patch.key;
            downloadURL = downloadURL + (downloadURL.Contains("?") ? "&" : "?") + "time=" + System.DateTime.Now.ToString("yyyyMMddHHmmss");

            // ダウンロードが完了するとワークエリアのデータが最新バージョンになる
            for (int i = 0; i < retryCount; i++)
            {
                using (WWW www = new WWW(downloadURL))
                {
                    yield return www;

                    if (!string.IsNullOrEmpty(www.error))
                    {
                        Debug.LogError(string.Format(www.error + "\nPath = " + downloadURL));
                        www.Dispose();
                        if (i == retryCount - 1)
                        {
                            if (callback != null)
                            {
                                var message = Configs.IsDevelop ? string.Format("「{0}」\nダウンロードに失敗しました。", patch.key) : "ダウンロードに失敗しました。";
                                callback(message);
                            }
                            yield break;
                        }
                        else
                        {
                            yield return new WaitForSeconds(2);
                            continue;
                        }
                    }
                    
                    //各アセットフォルダ名のディレクトリが存在しない場合、ディレクトリの作成
                    string path = GetPath(rootDirectory);
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    try
                    {
                        //ファイルを作る
                        File.WriteAllBytes(path + "/" + fileName, www.bytes);
                        break;
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e.Message + "\nPath = " + path + "/" + fileName);
                        if (i == retryCount - 1)
                        {
                            if (callback != null)
                            {
                                var message = Configs.IsDevelop ? string.Format("「{0}」\nダウンロードに失敗しました。", patch.key) : "ダウンロードに失敗しました。";
                                callback(message);
                            }
                            yield break;
                        }
                        continue;
                    }
                }
            }
            //パッチ情報を上書き保存
            string json = JsonUtility.ToJson(new Serialization<PatchModel>(localPatchList));
            PlayerPrefs.SetString(LocalPatch, json);
            PlayerPrefs.Save();

            SafeReport(inProgress, (float)count / (float)patchList.Count);

        }//foreach

        SafeReport(inProgress, 1.0f);
        yield return new WaitForEndOfFrame();
    }

    bool IsInsideAssetDirectory(string rootDirectory, string fileName)
    {
        try
        {
            var baseDir = Path.GetFullPath(GetDirectory()).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var target = Path.GetFullPath(Path.Combine(GetPath(rootDirectory), fileName));
            return target.StartsWith(baseDir, StringComparison.Ordinal);
        }
        catch (Exception)
        {
            return false;
        }
    }

    void SafeReport(IProgress<float> inProgress, float progress)
    {
        if (inProgress != null)
        {
            inProgress.Report(progress);
        }
    }




}
