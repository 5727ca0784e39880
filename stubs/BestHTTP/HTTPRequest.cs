// Stand-in for BestHTTP's HTTPRequest/HTTPResponse: HttpClient (loopback, hosts via HostMap) on a pool thread, state and callback on the loop.
using System;
using System.Collections;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace BestHTTP
{
    public enum HTTPRequestStates { Initial, Queued, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }

    public enum HTTPStatusCode { OK = 200, NotModified = 304, BadRequest = 400, Forbidden = 403, NotFound = 404, InternalServerError = 500, ServiceUnavailable = 503 }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public class HTTPResponse
    {
        internal HTTPResponse(int statusCode, string message, byte[] data) { StatusCode = statusCode; Message = message; Data = data; }
        public int StatusCode { get; }
        public string Message { get; }
        public bool IsSuccess => (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304;
        public byte[] Data { get; }
        public string DataAsText => Data == null ? null : System.Text.Encoding.UTF8.GetString(Data);
        public Texture2D DataAsTexture2D
        {
            get
            {
                var tex = new Texture2D(0, 0);
                tex.LoadImage(Data);
                return tex;
            }
        }
    }

    public class HTTPRequest : IEnumerator, IDisposable
    {
        private readonly OnRequestFinishedDelegate _callback;

        public HTTPRequest(Uri uri) : this(uri, null) { }
        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) { Uri = uri; _callback = callback; }

        public Uri Uri { get; }
        public HTTPRequestStates State { get; private set; } = HTTPRequestStates.Initial;
        public HTTPResponse Response { get; private set; }
        public Exception Exception { get; private set; }

        public HTTPRequest Send()
        {
            // Goes straight to Processing, while BestHTTP's manager first marks a sent request
            // Queued.
            State = HTTPRequestStates.Processing;
            Interlocked.Increment(ref Engine.pendingIO);
            Task.Run(Fetch);
            return this;
        }

        private async Task Fetch()
        {
            HTTPResponse response = null;
            Exception error = null;
            var state = HTTPRequestStates.Finished;
            try
            {
                // One 60-second limit covers the whole exchange, body included, and its expiry
                // always ends in TimedOut; BestHTTP has a separate connect timeout that it reports
                // as ConnectionTimedOut.
                using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(60));
                using var reply = await HostMap.Http.GetAsync(HostMap.Rewrite(Uri.ToString()), timeout.Token);
                response = new HTTPResponse((int)reply.StatusCode, reply.ReasonPhrase, await reply.Content.ReadAsByteArrayAsync(timeout.Token));
            }
            catch (TaskCanceledException e) { error = e; state = HTTPRequestStates.TimedOut; }
            catch (Exception e) { error = e; state = HTTPRequestStates.Error; }
            Engine.Post(() =>
            {
                Interlocked.Decrement(ref Engine.pendingIO);
                Response = response;
                Exception = error;
                State = state;
                _callback?.Invoke(this, response);
            });
        }

        // A coroutine that yields the request waits until it has ended.
        public object Current => null;
        public bool MoveNext() => State < HTTPRequestStates.Finished;
        public void Reset() { }
        public void Dispose() { }
    }
}
