/*
 * Wraps HTTP calls to the game server as UniRx observables that coroutines can yield on. Get, Post
 * and the battle helpers build a path with GetUri, send it with the shared headers, and pass the
 * request through CommonHandler. CommonHandler adds a 30 second timeout, decompresses gzip bodies,
 * deserializes the result with Utf8Json and turns server errors into exceptions. DialogHandler and
 * ShowDialog then show any error, message or notification; for the codes they recognise, they drop
 * the session header and load the title scene. When DebugData is in debug mode, battle creation
 * adds query arguments taken from it.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UniRx;
using Utf8Json;
using System;
using UnityEngine.SceneManagement;

public static class ObservableClient
{
    private const string maintenanceText = "エラーコード：999\n\nサーバメンテナンス中です。\n詳しくはお知らせをご確認ください。";
    /// <summary>
    /// Used instead of the request's own error text when the device reports no network
    /// reachability.
    /// </summary>
    private const string NetworkErrorText = "エラーコード：440\n\nネットワークが繋がっていません。";

    /// <summary>
    /// Shared by every request built here; ShowDialog removes its X-Session-Id entry before loading
    /// the title scene, so later requests go out without that entry.
    /// </summary>
    public static Dictionary<string, string> headers = new Dictionary<string, string>();

    /// <summary>
    /// Configに書かれたURIから引数uriまでの文字列を生成
    /// </summary>
    /// <param name="uri"></param>
    /// <returns></returns>
    private static string GetUri(string uri)
    {
        // The compression setting decides whether the server is asked for a gzip body; Brotli and
        // any other value return the combined path unchanged.
        var compress = SingletonMonoBehaviour<ApplicationSettings>.Instance.Compress;
        switch (compress)
        {
            case CompressType.GZip:
                var path = System.IO.Path.Combine(Configs.URI, uri);
                // A path with no '?' gets "?gz=dl", one ending in '&' gets "gz=dl", and any other
                // gets "&gz=dl"; for example, "battle/1?command=x" becomes
                // "battle/1?command=x&gz=dl".
                path += path.Contains("?") ? path.EndsWith("&") ? "gz=dl" : "&gz=dl" : "?gz=dl";
                return path;

            case CompressType.Brotli:
            default:
                return System.IO.Path.Combine(Configs.URI, uri);
        }
    }

    /// <summary>
    /// ダイアログを表示して終了を待つコルーチン
    /// 通信失敗した時呼び出される（ゲーム開始時にuser_idを送って通信失敗したらで確認済み）
    /// </summary>
    /// <typeparam name="TModel"></typeparam>
    /// <param name="observable"></param>
    /// <param name="isOverlay"></param>
    /// <returns></returns>
    public static IEnumerator DialogHandler<TModel>(
        ObservableYieldInstruction<TModel> observable,
        bool isOverlay = false) where TModel : ResponseBase
    {
        // A failed observable shows only its error text. On success, the response message and then
        // the notification are each shown, and each waits for the user before the next.
        if (observable.HasError)
        {
            yield return ShowDialog(observable.Error.Message, isOverlay);
        }
        else
        {
            if (!string.IsNullOrEmpty(observable.Result.Message))
            {
                yield return ShowDialog(observable.Result.Message, isOverlay);
            }
            // 通信で取れたNoifications（エラー情報？）があった時ダイアログ表示
            // NotificationsがNull、つまり通信で何も返ってこなかった時はエラー表示はしない
            if (observable.Result.Notifications != null)
            {
                // The notification text is shown even when it is empty, unlike the Message check
                // above.
                yield return ShowDialog(observable.Result.Notifications.Message, isOverlay);

                // 通信エラーコードが100000の時はタイトルシーンへ
                if (observable.Result.Notifications.Code == 100000)
                {
                    // This happens after the dialog closes, whichever button was pressed, unless
                    // ShowDialog has already loaded the title scene.
                    SceneManager.LoadScene(Scene.Title.ToString());
                }
            }
        }
    }

    /// <summary>
    /// 通信結果に応じて、エラーコード付きのダイアログを取得してくるコルーチン
    /// （ObservableClient.cs内で使用）
    /// </summary>
    /// <param name="message"></param>
    /// <param name="isOverlay"></param>
    /// <returns></returns>
    private static IEnumerator ShowDialog(string message, bool isOverlay)
    {
        // The code is found by substring search in the order 998, 999, 440, so a message
        // containing both "998" and "440" gets 998. NetworkErrorText gives 440, and a message with
        // none of the three stays at 0.
        int errorCode = 0;
        if (message.Contains(998.ToString()))
        {
            errorCode = 998;
        }
        else if (message.Contains(999.ToString()))
        {
            errorCode = 999;
        }
        else if (message.Contains(440.ToString()))
        {
            errorCode = 440;
        }

        // ↑の処理で汎用ダイアログを取得してきて、ここで表示する
        var dialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.Single, new SingleDialogData
        {
            text = message,
            errorCode = errorCode,
        }, isOverlay);

        yield return dialog.WaitForDecide();

        // Only a No decision hides the dialog, then waits half a second before any scene change.
        if (dialog.decisionType == DecisionType.No)
        {
            SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
            yield return new WaitForSeconds(0.5f);
            // For 998, 999 or 440 the session header is dropped and the title scene loads; with
            // code 0 the dialog is simply closed.
            if (errorCode != 0)
            {
                headers.Remove("X-Session-Id");
                SceneManager.LoadScene(Scene.Title.ToString());
            }
        }
    }
    /// <summary>
    /// Returns true only when the data has at least two bytes and they equal the two GZIP_MAGIC
    /// bytes; null or shorter data returns false, and the caller then treats the body as plain
    /// text.
    /// </summary>
    public static bool IsGZIP(byte[] _header)
    {
        if (_header == null || _header.Length < 2)
        {
            return false;
        }
        byte[] GZIP_MAGIC = new byte[] { 31, 139 };
        if (_header[0] != GZIP_MAGIC[0] || _header[1] != GZIP_MAGIC[1])
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// HTTPpostメソッドのタイムアウトエラーや再送処理を行うメソッド
    /// 通信時に送られてきたエラーコードとエラーメッセージを表示している
    /// </summary>
    /// <typeparam name="TModel"></typeparam>
    /// <param name="self"></param>
    /// <param name="throwOnError"></param>
    /// <returns></returns>
    private static IObservable<TModel> CommonHandler<TModel>(this IObservable<UnityWebRequest> self, bool throwOnError = false) where TModel : ResponseBase
    {
        // The steps run in this order: timeout, logging, decoding, error mapping, network-error
        // mapping, then PublishLast with RefCount so that subscribers share one request and its
        // last value. A timeout raises TimeoutException, which the Catch below does not convert.
        return self
            .Timeout(System.TimeSpan.FromSeconds(30f))
            .Do(obj =>
            {
                // This decompression serves only the log; Select below decompresses the same bytes
                // again to deserialize them.
                if (IsGZIP(obj.downloadHandler.data))
                {
                    using (MemoryStream memoryStream = new MemoryStream(obj.downloadHandler.data))
                    using (Unity.IO.Compression.GZipStream gZipStream = new Unity.IO.Compression.GZipStream(memoryStream, Unity.IO.Compression.CompressionMode.Decompress))
                    using (StreamReader streamReader = new StreamReader(gZipStream))
                    {
                        Debug.LogFormat("<color=\"green\">GZIP</color>  {0}\n{1}", obj.url, streamReader.ReadToEnd());
                    }
                }
                else
                {
                    Debug.LogFormat("{0}\n{1}", obj.url, obj.downloadHandler.text);
                }
            })
            .Select(obj =>
            {
                if (IsGZIP(obj.downloadHandler.data))
                {
                    using (MemoryStream memoryStream = new MemoryStream(obj.downloadHandler.data))
                    using (Unity.IO.Compression.GZipStream gZipStream = new Unity.IO.Compression.GZipStream(memoryStream, Unity.IO.Compression.CompressionMode.Decompress))
                    using (StreamReader streamReader = new StreamReader(gZipStream))
                    {
                        // Gzip bodies are read into a string and deserialized from it; plain
                        // bodies are deserialized directly from the raw bytes.
                        return JsonSerializer.Deserialize<TModel>(streamReader.ReadToEnd());
                    }
                }
                else
                {
                    return JsonSerializer.Deserialize<TModel>(obj.downloadHandler.data);
                }
            })
            .SelectMany(model =>
                Observable.Create<TModel>(observer =>
                {
                    // Any non-null Errors becomes an ApiException, whatever its code. A code
                    // 100000 notification is checked only when Errors is null, and it raises
                    // ReturnTitleException only if throwOnError is true; otherwise the model is
                    // passed on.
                    if (model.Errors != null)
                    {
                        if (model.Errors.Code == 998)
                        {
                            observer.OnError(new ApiException(model.Errors));
                        }
                        else if (model.Errors.Code == 999)
                        {
                            observer.OnError(new ApiException(model.Errors));
                        }
                        else
                        {
                            //不明なエラーの場合
                            observer.OnError(new ApiException(model.Errors));
                        }
                    }
                    else if (model.Notifications != null &&
                             model.Notifications.Code == 100000 &&
                             throwOnError)
                    {
                        observer.OnError(new ReturnTitleException(model.Notifications.Message));
                    }
                    else
                    {
                        observer.OnNext(model);
                    }
                    // Each branch ends here, so the inner sequence finishes after one value or one
                    // error.
                    observer.OnCompleted();
                    return Disposable.Empty;
                })
            )
            .Catch<TModel, UnityWebRequestErrorException>(ex =>
            {
                // Only UnityWebRequestErrorException is caught here. It becomes
                // ReturnTitleException, carrying NetworkErrorText when the device is unreachable
                // and the request's own message otherwise; ApiException and timeouts pass through.
                var currentNetwork = Application.internetReachability;
                if (currentNetwork == NetworkReachability.NotReachable)
                {
                    return Observable.Throw<TModel>(new ObservableClient.ReturnTitleException(NetworkErrorText));
                }
                return Observable.Throw<TModel>(new ObservableClient.ReturnTitleException(ex.Message));
            })
            .PublishLast()
            .RefCount();
    }
    /// <summary>
    /// Raised by CommonHandler for request errors and, when throwOnError is set, for code 100000
    /// notifications.
    /// </summary>
    public class ReturnTitleException : System.Exception
    {
        public ReturnTitleException() : base() { }
        public ReturnTitleException(string message) : base(message) { }
        public ReturnTitleException(string message, System.Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// コンテンツをロードして返す
    /// </summary>
    /// <typeparam name="TModel"></typeparam>
    /// <param name="uri"></param>
    /// <param name="throwOnError"></param>
    /// <returns></returns>
    public static ObservableYieldInstruction<TModel> Get<TModel>(string uri, bool throwOnError = false) where TModel : ResponseBase
    {
        // throwOnError goes both to CommonHandler, where it turns on the code 100000 exception,
        // and to ToYieldInstruction, where it decides whether errors are rethrown in the waiting
        // coroutine or left in HasError for DialogHandler.
        return
            CommonHandler<TModel>(ObservableUnityWebRequest.GetWWW(GetUri(uri), headers), throwOnError).ToYieldInstruction<TModel>(throwOnError);
    }

    /// <summary>
    /// データをアップロードしてレスポンスを返す
    /// </summary>
    /// <typeparam name="TModel"></typeparam>
    /// <param name="uri"></param>
    /// <param name="data"></param>
    /// <param name="throwOnError"></param>
    /// <returns></returns>
    public static ObservableYieldInstruction<TModel> Post<TModel>(string uri, Dictionary<string, string> data = null,
        bool throwOnError = false) where TModel : ResponseBase
    {
        // data may be null and is passed to PostWWW as given; the headers and throwOnError
        // handling are the same as in Get.
        return
            CommonHandler<TModel>(ObservableUnityWebRequest.PostWWW(GetUri(uri), headers, data),
                    throwOnError)
                .ToYieldInstruction<TModel>(throwOnError);
    }

    /// <summary>
    /// フレンドバトル等のバトルデータ取得メソッド
    /// </summary>
    /// <param name="battleId"></param>
    /// <returns></returns>
    public static ObservableYieldInstruction<Battle.BattleResponse> GetBattleAsync(string battleId)
    {
        // URL = URI 新シナリオバトル /battles/{battleId}
        var url = GetUri(string.Format("battles/{0}", battleId));
        // Unlike the other battle calls, this one uses the "battles/" path and calls
        // ToYieldInstruction without an explicit throwOnError.
        var request = (ObservableUnityWebRequest.GetWWW(url,ObservableClient.headers));
        var response = CommonHandler<Battle.BattleResponse>(request);
        return response.ToYieldInstruction<Battle.BattleResponse>();
    }

    /// <summary>
    /// バトルIDとコマンドを送るだけで、自動でバトル情報をパースしたmodelを返す
    /// </summary>
    /// <param name="battleId"></param>
    /// <param name="command"></param> 行動コマンド（写す、写させる、本やら飴のコマンド）
    /// <param name="selectId"></param> 本やら飴の場合？
    /// <param name="place"></param> 写すのに使うカードの場所？
    /// <returns></returns>
    public static ObservableYieldInstruction<Battle.BattleResponse> GetBattleAsync(string battleId, BattleCommand command, long selectId, long place)
    {
        // BattleTest.UseStringCommand decides whether URLFormat receives the command as text from
        // EnumToStringCommand or as its integer value. Both branches keep errors on the yield
        // instruction instead of throwing.
        if (Battle.BattleTest.UseStringCommand)
        {
            string commandString = Battle.BattleTest.EnumToStringCommand(command);
            var url = GetUri(string.Format(Battle.BattleTest.URLFormat, battleId, commandString, selectId, place));
            var request = ObservableUnityWebRequest.GetWWW(url, ObservableClient.headers);
            var response = CommonHandler<Battle.BattleResponse>(request);
            return response.ToYieldInstruction(false);
        }
        else
        {
            var request = ObservableUnityWebRequest.GetWWW(GetUri(string.Format(Battle.BattleTest.URLFormat, battleId, (int)command, selectId, place)), headers);
            var response = CommonHandler<Battle.BattleResponse>(request);
            return response.ToYieldInstruction(false);
        }
    }

    /// <summary>
    /// 他バトルでも使用されているメソッド
    /// バトルIDとバトルコマンドを送るだけで、自動でバトル情報をパースしたmodelを返す
    /// </summary>
    /// <param name="battleId"></param>
    /// <param name="cmd"></param>
    /// <param name="args"></param>
    /// <returns></returns>
    public static ObservableYieldInstruction<Battle.BattleResponse> GetBattleAsync(string battleId, BattleApiCommand cmd, Dictionary<string, string> args = null)
    {
        // The command is the enum name in lower case, and args are appended as &key=value pairs;
        // for battleId 7, a command named Attack and args {x: 1}, the path is
        // battle/7?command=attack&x=1.
        var command = cmd.ToString().ToLower();
        var url = @"battle/" + battleId + @"?command=" + command;

        var arg_str = string.Empty;
        if (args != null)
        {
            foreach (var arg in args)
            {
                arg_str += "&" + arg.Key + "=" + arg.Value;
            }
        }
        url += arg_str;
        var request = (ObservableUnityWebRequest.GetWWW(GetUri(url), headers));
        var response = CommonHandler<Battle.BattleResponse>(request);
        return response.ToYieldInstruction<Battle.BattleResponse>(false);
    }

    /// <summary>
    /// バトルを生成するときに呼び出される（新バトルには非対応）
    /// </summary>
    /// <param name="battleType"></param>
    /// <param name="battleTargetId"></param>
    /// <param name="eventId"></param>
    /// <returns></returns>
    public static ObservableYieldInstruction<Battle.BattleResponse> CreateBattleAsync (
        BattleType battleType, string battleTargetId = null, string eventId = null)
    {
        // The path comes from GetBattleCreateUrlBase and the query from GetBattleCreateArgs
        // through BuildURL, then GetUri adds the server root. The full URI is built once for the
        // log and again for the request.
        string url = GetBattleCreateUrlBase(battleType, battleTargetId, eventId);
        var args = GetBattleCreateArgs(battleType, battleTargetId);
        var FormatURL = BuildURL(url, args);
        var uri = GetUri(FormatURL);
        Debug.Log("GET URI URL");
        Debug.Log(uri);
        var request = (ObservableUnityWebRequest.GetWWW(GetUri(FormatURL), headers));

        var response = CommonHandler<Battle.BattleResponse>(request);
        return response.ToYieldInstruction<Battle.BattleResponse>(false);
    }

    /// <summary>
    /// バトルを生成するときに呼び出される（新バトルは未実装）
    /// </summary>
    /// <param name="battleType"></param>
    /// <param name="battleTargetPlayerId"></param>
    /// <param name="eventId"></param>
    /// <returns></returns>
    public static ObservableYieldInstruction<Battle.BattleResponse> CreateBattleAsyncByPid(
        BattleType battleType, string battleTargetPlayerId, string eventId = null)
    {
        string url = GetBattleCreateUrlBase(battleType, battleTargetPlayerId, eventId);
        var args = GetBattleCreateArgs(battleType, battleTargetPlayerId);

        // mode を追加
        args.Add("mode", "pid");
        var FormatURL = BuildURL(url, args);
        var uri = GetUri(FormatURL);
        Debug.Log("GET URI URL");
        Debug.Log(uri);
        var request = (ObservableUnityWebRequest.GetWWW(GetUri(FormatURL), headers));

        var response = CommonHandler<Battle.BattleResponse>(request);
        return response.ToYieldInstruction<Battle.BattleResponse>(false);
    }

    /// <summary>
    /// バトルを閉じる時に呼び出される
    /// </summary>
    /// <param name="battleId"></param>
    /// <returns></returns>
    public static ObservableYieldInstruction<Battle.BattleResponse> CloseBattleAsync(string battleId)
    {
        // Plain GET to battle/close/{battleId}, with errors kept on the yield instruction.
        var url = @"battle/close/" + battleId;
        var request = (ObservableUnityWebRequest.GetWWW(GetUri(url), headers));
        var response = CommonHandler<Battle.BattleResponse>(request);
        return response.ToYieldInstruction<Battle.BattleResponse>(false);
    }

    /// <summary>
    /// Always adds '?' and leaves a trailing '&amp;' after the last pair. ("battle/create/1/x", {a:
    /// 1}) gives "battle/create/1/x?a=1&amp;", and an empty dictionary gives "battle/create/1/x?".
    /// Under GZip, GetUri then appends "gz=dl" right after the '&amp;'.
    /// </summary>
    public static string BuildURL(string baseUrl, Dictionary<string, string> dict)
    {
        var s = new StringBuilder();
        s.Append(baseUrl);
        s.Append("?");
        foreach (var element in dict)
        {
            s.Append(element.Key);
            s.Append("=");
            s.Append(element.Value);
            s.Append("&");
        }
        return s.ToString();
    }

    /// <summary>
    /// バトルを生成する際に使用
    /// </summary>
    /// <param name="battleType"></param>
    /// <param name="targetId"></param>
    /// <param name="eventId"></param>
    /// <returns></returns>
    private static string GetBattleCreateUrlBase(BattleType battleType, string targetId, string eventId = null)
    {
        // The path is the API root, the battle type's integer value and the target id; for a type
        // valued 3 and target abc outside debug mode, it is battle/create/3/abc.
        string typeString = ((int)battleType).ToString();
        string battleAPI;
        if (SingletonMonoBehaviour<DebugData>.Instance.isDebugMode)
        {
            battleAPI = @"battle/createdebug/";
        }
        else
        {
            battleAPI = @"battle/create/";
        }
        
        string url = battleAPI + typeString + "/" + targetId;

        // With no eventId, MATCH_RANK adds the EventId of the first schedule entry whose EventType
        // is 1 and other types add nothing; a given eventId is added for any type.
        if (eventId == null)
        {
            switch (battleType)
            {
                case BattleType.MATCH_RANK:
                    url += "/" + SingletonMonoBehaviour<UserDataRepository>.Instance.multiBattleHomeModel.Schedule.FirstOrDefault(x => x.EventType == 1).EventId.ToString();
                    break;
            }
        }
        else
        {
            url += "/" + eventId;
        }

        return url;
    }

    /// <summary>
    /// バトルを生成する時にデバッグバトルかどうか調べるメソッド
    /// </summary>
    /// <param name="battleType"></param>
    /// <param name="battleTargetId"></param>
    /// <returns></returns>
    private static Dictionary<string, string> GetBattleCreateArgs(BattleType battleType, string battleTargetId)
    {
        // Outside debug mode the dictionary stays empty, so BuildURL adds only the '?'. In debug
        // mode all four hp and energy values are sent, plus btl_dbg_shuffle=1 when isShuffle is
        // set; the default DebugData sends hp 7000 and 7000 and energy 0 and 0.
        var args = new Dictionary<string, string>();
        if (SingletonMonoBehaviour<DebugData>.Instance.isDebugMode)
        {
            if (SingletonMonoBehaviour<DebugData>.Instance.isShuffle)
            {
                args.Add("btl_dbg_shuffle", "1");
            }
            args.Add("btl_user1_hp", SingletonMonoBehaviour<DebugData>.Instance.myLife.ToString());
            args.Add("btl_user2_hp", SingletonMonoBehaviour<DebugData>.Instance.enemyLife.ToString());
            args.Add("btl_user1_energy", SingletonMonoBehaviour<DebugData>.Instance.myEnergy.ToString());
            args.Add("btl_user2_energy", SingletonMonoBehaviour<DebugData>.Instance.enemyEnergy.ToString());
        }

        return args;
    }
}
