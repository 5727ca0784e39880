/*
 * Keeps local copies in line with the file list in a bucket's JSON index, as coroutines that
 * report through an observer. LoadCheck only compares the index with the last saved local index
 * and the files on disk, returning an up-to-date flag per file name. LoadFileList downloads each
 * matching file that is missing, has a different size or has a new LastModified, reporting
 * progress from 0 to 1. It saves the new index only once every file has been handled. Both read
 * the old index through loadLocalFileToDictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using BestHTTP;
using UnityEngine;
using UniRx;
using Utf8Json;
using Debug = UnityEngine.Debug;
using System.IO;
using UnityEngine.SceneManagement;

namespace awsS3
{
    public class S3Loader
    {
        public static IEnumerator LoadCheck(string inS3Bucket, string inJsonURL,
            string inStoreDir, Regex filter,IObserver<SortedDictionary<string,bool>> observer) {

            // The local index is named after the last segment of the JSON URL; "list/files.json"
            // is stored as inStoreDir/files.json.
            string[] token = inJsonURL.Split('/');
            string localJsonPath = Path.Combine(inStoreDir, token[token.Length - 1]);

            var req = new HTTPRequest(new Uri(inS3Bucket + inJsonURL));
            req.Send();

            Dictionary<string, S3Content> oldfiles = loadLocalFileToDictionary(localJsonPath);

            yield return req;
            // With no response at all, a connection error is reported; otherwise the status code
            // is included. Either way the coroutine ends without OnNext.
            if (!HTTPUtil.StatusCheck(req,req.Response))
            {
                if(req.Response == null)
                {
                    observer.OnError(new IOException("サーバー接続エラー"));
                }
                else
                {
                    observer.OnError(new IOException("ロードエラー code:" + req.Response.StatusCode));
                }
                yield break;
            }

            var ret = new SortedDictionary<string, bool>();
            S3Object s3obj = JsonSerializer.Deserialize<S3Object>(req.Response.Data);

            foreach (var c in s3obj.Contents) {

                if (filter.IsMatch(c.Key))
                {

                    int num = TakeOnlyNumFromPathEnd(c.Key);

                    // Existence and size are checked under Application.persistentDataPath joined
                    // with the key.
                    var storeFile = Path.Combine(Application.persistentDataPath, c.Key);
                    var name = Path.GetFileNameWithoutExtension(c.Key);

                    // A file counts as current only if the old index lists its key with the same
                    // LastModified and the file exists with the listed size.
                    if (oldfiles.ContainsKey(c.Key) &&
                        oldfiles[c.Key].LastModified.Equals(c.LastModified) &&
                        File.Exists(storeFile) &&
                        (new FileInfo(storeFile)).Length == c.Size)
                    {
                        // Keys are file names without extension, so two keys with the same name in
                        // different folders share one entry, which stays false if either is stale.
                        if (!ret.ContainsKey(name))
                        {
                            ret.Add(name, true);
                        }
                    }
                    else
                    {
                        // A stale file sets false even over an earlier true for the same name;
                        // keys that do not match filter never appear in the result.
                        ret[name] = false;
                    }
                }
            }

            observer.OnNext(ret);
            observer.OnCompleted();
        }


        /// 1.インダウンロード前にJSONを落として差分チェック（コンストラクタ？）
        /// 2.キャラとかステージターゲットとか背景のサーバーからロードと保存
        ///
        public static IEnumerator LoadFileList(string inS3Bucket, string inJsonURL,
            string inStoreDir,Regex filter, IObserver<float> observer) {

            string[] token = inJsonURL.Split('/');
            string localJsonPath = Path.Combine(inStoreDir,token[token.Length-1]);

            var req = new HTTPRequest(new Uri(inS3Bucket + inJsonURL));
            req.Send();


            yield return req;
            if (!HTTPUtil.StatusCheck(req,req.Response)) {
                if (req.Response == null)
                {
                    observer.OnError(new IOException("サーバー接続エラー"));
                }
                else
                {
                    observer.OnError(new IOException("ロードエラー code:" + req.Response.StatusCode));
                }
                yield break;
            }
            S3Object s3obj = null;
            Dictionary<string, S3Content> oldfiles = loadLocalFileToDictionary(localJsonPath);
            

            s3obj = JsonSerializer.Deserialize<S3Object>(req.Response.Data); 

            // allcount includes folder and filtered-out entries, but those skip the report, so
            // progress can jump; 4 entries with one skipped report 0, 0.25 and 0.5, then 1.
            float allcount = (float)s3obj.Contents.Length;
            float nowcount = 0;
            foreach (var c in s3obj.Contents) {

                var storeFile = Path.Combine(inStoreDir, c.Key);

                // 最後尾が「/」ならDirとして考えてcontinue
                if (storeFile[storeFile.Length - 1] == '/' ||
                    !filter.IsMatch(c.Key)) {
                    continue;
                }

                // 保存先ディレクトリ外を指すキーは扱わない
                if (!IsInsideDirectory(inStoreDir, storeFile)) {
                    Debug.LogWarning("## " + c.Key + " 保存先外のためスキップ");
                    continue;
                }

                FileInfo fileinfo = new FileInfo(storeFile);

                if (Debug.isDebugBuild && fileinfo.Exists) {
                    Debug.Log("## " + c.Key + " 更新 元の長さ" + fileinfo.Length + " サーバーのサイズ" + c.Size);
                }

                // 以下の条件を満たさない場合は更新
                // 1.ローカルの古いJSONに記載がある
                // 2.ファイルが存在する
                // 3.サイズが一致する
                // 4.LastModifiedが一致する
                if(!oldfiles.ContainsKey(c.Key) ||
                    !fileinfo.Exists ||
                    fileinfo.Length != c.Size ||
                    c.LastModified != oldfiles[c.Key].LastModified) {

                    Debug.Log(c.Key + " 更新 ##");

                    // 差分処理で実行
                    int retryCount = 5;
                    // Up to five attempts are made, with 2 seconds between exception failures. A
                    // non-2xx status without an exception retries immediately, and if all five
                    // attempts give bad status OnError is reported and loading stops.
                    for (int i = 0; i < retryCount; i++) {

                        var req2 = new HTTPRequest(new Uri(Path.Combine(inS3Bucket, c.Key)));
                        req2.Send();
                        
                        yield return req2;

                        // 例外エラーの帰りはステータスコードもnullなのでこれで見る
                        if (req2.Exception != null) {

                            // 最後のリトライなら
                            if (i == retryCount - 1) {


                                var dialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.Single, new SingleDialogData
                                {
                                    text = "ダウンロードに失敗しました。",
                                    errorCode = 0,
                                }, false);
                                yield return dialog.WaitForDecide();
                                // This waits until the choice is Yes, then always returns to the
                                // title scene and stops loading.
                                yield return new WaitWhile(() => dialog.decisionType != DecisionType.Yes);
                                SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
                                SceneManager.LoadScene(Scene.Title.ToString());
                                yield break;



                            }

                            yield return new WaitForSeconds(2f);
                           

                        } else if (HTTPUtil.StatusCheck(req2, req2.Response)) {

                            // ちゃんと来たらそのまま上書きアンド抜ける
                            try
                            {
                                File.WriteAllBytes(storeFile, req2.Response.Data);
                            }
                            catch(Exception ex)
                            {
                                observer.OnError(ex);
                            }
                            break;

                        } else if (i == retryCount - 1) {

                            observer.OnError(new IOException(req2.Response == null ? "サーバー接続エラー" : "ロードエラー code:" + req2.Response.StatusCode));
                            yield break;

                        }

                    }

                }
                
                // Reported before the count increases, so the first handled file reports 0.
                observer.OnNext(nowcount/allcount);
                nowcount++;

            }

            // 成功なら最後に、JSONに書かれていたファイルリストを.localPathの位置に書き出す
            File.WriteAllBytes(localJsonPath, req.Response.Data);
            req = null;                     //req開放

            observer.OnNext(1f);

            // One frame passes after the final value of 1 before completion.
            yield return null;
            observer.OnCompleted();

        }

        /// <summary>
        /// A missing file, or one of 10 bytes or fewer, gives an empty dictionary, so every key
        /// then counts as new. A key that appears twice in the saved index makes Add throw.
        /// </summary>
        private static Dictionary<string, S3Content> loadLocalFileToDictionary(string inLocalPath) {

            Dictionary<string, S3Content> oldfiles = new Dictionary<string, S3Content>();

            // 既存のリストを読み（ファイルが存在した場合） Dictjonaryに変換
            // 存在しなかった場合は何もせずスルー
            if (File.Exists(inLocalPath)) {

                Byte[] bufdata = File.ReadAllBytes(inLocalPath);

                if (bufdata.Length > 10) {
                    S3Object s3obj_old = JsonSerializer.Deserialize<S3Object>(bufdata);

                    // どうにかdictionaryに変換
                    foreach (var c in s3obj_old.Contents) {
                        oldfiles.Add(c.Key, c);
                    }
                }
            }
            return oldfiles;
        }

        /// <summary>
        /// Both paths are resolved to full form, and the target must start with the base plus a
        /// trailing separator, so "store/../x" and a sibling such as "store2/x" are rejected. An
        /// empty base means the current directory, and any path error returns false.
        /// </summary>
        private static bool IsInsideDirectory(string inBaseDir, string inPath) {
            try {
                string root = Path.GetFullPath(string.IsNullOrEmpty(inBaseDir) ? "." : inBaseDir);
                char last = root[root.Length - 1];
                if (last != Path.DirectorySeparatorChar && last != Path.AltDirectorySeparatorChar) {
                    root += Path.DirectorySeparatorChar;
                }
                string full = Path.GetFullPath(inPath);
                return full.StartsWith(root, StringComparison.Ordinal);
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Removes every non-digit from the last path segment and parses what is left;
        /// "chara/ch012_a3.png" gives "0123", which is 123. No digits, or too many for an int, give
        /// -1.
        /// </summary>
        private static int TakeOnlyNumFromPathEnd(string inStr) {
            // パスを切る
            string[] _tokens = inStr.Split('/');
            // 末尾から0番を取得
            string tgtStr = _tokens[_tokens.Length - 1];

            int out_num = -1;
            string pre = RegexOnlyNumber.Replace(tgtStr, string.Empty);
            if (!string.IsNullOrEmpty(pre) && int.TryParse(pre, out out_num)) {
                return out_num;
            } else {
                return -1;
            }

        }

        // 正規表現系
        // 汎用読み
        public static Regex SOUND_ADVENTURE = new Regex(@"Sound/[ADV_].*");
        /// <summary>
        /// "[ADV_]" is a character class, so these match "Sound/" followed by one character that
        /// is, or is not, A, D, V or underscore; neither pattern is anchored.
        /// </summary>
        public static Regex SOUND_NOT_ADVENTURE = new Regex(@"Sound/[^ADV_].*");
          
        // 数値のみ判定の正規表現
        private static Regex RegexOnlyNumber = new Regex(@"[^0-9]");
    }
}
