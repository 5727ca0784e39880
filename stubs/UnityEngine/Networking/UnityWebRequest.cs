// Stand-in for Unity's UnityWebRequest and its handlers: real HTTP over HttpClient on a pool thread; isDone flips when it ends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        private readonly Dictionary<string, string> _requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> _responseHeaders;
        private CancellationTokenSource _cancel;
        private volatile bool _done, _aborted;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public string method { get; set; } = "GET";
        /// <summary>Seconds; 0 waits without limit.</summary>
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; }
        public bool isDone => _done;
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;
        /// <summary>
        /// Progress stays 0 until the request ends and then becomes 1. Unity reports the fraction
        /// of the body received while downloading.
        /// </summary>
        public float downloadProgress => _done ? 1f : 0f;

        /// <summary>
        /// Headers are accepted at any time without checks. Unity throws if the request was already
        /// sent, and it rejects some reserved header names.
        /// </summary>
        public void SetRequestHeader(string name, string value) => _requestHeaders[name] = value;
        public string GetResponseHeader(string name) => _responseHeaders != null && _responseHeaders.TryGetValue(name, out var v) ? v : null;

        /// <summary>
        /// Calling this a second time starts another request and replaces _cancel in this stub.
        /// Unity throws InvalidOperationException for a request that was already sent.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation(this);
            _cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            Interlocked.Increment(ref Engine.pendingIO);
            Task.Run(() => Run(_cancel.Token)).ContinueWith(_ => Engine.Post(() => { Interlocked.Decrement(ref Engine.pendingIO); op.Complete(); }));
            return op;
        }

        private async Task Run(CancellationToken token)
        {
            try
            {
                using var request = new HttpRequestMessage(new HttpMethod(method), HostMap.Rewrite(url));
                if (uploadHandler?.data != null) request.Content = new ByteArrayContent(uploadHandler.data);
                foreach (var h in _requestHeaders)
                    if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value)) request.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                if (request.Content != null && request.Content.Headers.ContentType == null)
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType ?? "application/octet-stream");
                using var response = await HostMap.Http.SendAsync(request, token);
                var body = await response.Content.ReadAsByteArrayAsync(token);
                _responseHeaders = response.Headers.Concat(response.Content.Headers)
                    .ToDictionary(h => h.Key, h => string.Join(", ", h.Value), StringComparer.OrdinalIgnoreCase);
                responseCode = (long)response.StatusCode;
                downloadHandler?.Receive(body);
                if (responseCode >= 400) { error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}"; result = Result.ProtocolError; }
                else result = Result.Success;
            }
            catch (OperationCanceledException) { error = _aborted ? "Request aborted" : "Request timeout"; result = Result.ConnectionError; }
            catch (Exception e) { error = "Cannot connect to destination host (" + (e.InnerException ?? e).Message + ")"; result = Result.ConnectionError; }
            finally { _done = true; }
        }

        public void Abort() { if (_done) return; _aborted = true; _cancel?.Cancel(); }
        /// <summary>
        /// Dispose only aborts in this stub. Unity also releases the request and, by default,
        /// disposes its download and upload handlers.
        /// </summary>
        public void Dispose() => Abort();

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, "HEAD");
        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData));
        public static UnityWebRequest Put(string uri, byte[] bodyData) => new UnityWebRequest(uri, "PUT", new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        /// <summary>As Unity does, the string is URL-encoded and sent as a form body.</summary>
        public static UnityWebRequest Post(string uri, string postData) => Form(uri, Encoding.UTF8.GetBytes(WebUtility.UrlEncode(postData ?? "")), "application/x-www-form-urlencoded");
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields) =>
            Form(uri, Encoding.UTF8.GetBytes(string.Join("&", formFields.Select(f => WebUtility.UrlEncode(f.Key) + "=" + WebUtility.UrlEncode(f.Value)))), "application/x-www-form-urlencoded");
        public static UnityWebRequest Post(string uri, WWWForm formData) => Form(uri, formData.data, formData.headers["Content-Type"]);
        private static UnityWebRequest Form(string uri, byte[] body, string contentType) =>
            new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), body.Length == 0 ? null : new UploadHandlerRaw(body) { contentType = contentType });
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
        public UnityWebRequest webRequest { get; }
        public override bool isDone => webRequest.isDone;
        public override float progress => webRequest.downloadProgress;
    }

    public abstract class DownloadHandler : IDisposable
    {
        private byte[] _data = new byte[0];
        public bool isDone { get; private set; }
        public byte[] data => _data;
        /// <summary>
        /// Always decodes as UTF-8 here. Unity uses the charset named in the response's
        /// Content-Type, falling back to UTF-8 when none is given.
        /// </summary>
        public string text => Encoding.UTF8.GetString(_data);
        internal virtual void Receive(byte[] body) { _data = body; isDone = true; }
        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public abstract class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }
}
