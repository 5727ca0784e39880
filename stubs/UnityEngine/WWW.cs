// Stand-in for Unity's WWW and WWWForm: WWW is a UnityWebRequest GET (real HTTP) that a coroutine waits on.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly UnityWebRequest _request;
        public WWW(string url) { _request = UnityWebRequest.Get(url); _request.SendWebRequest(); }
        public bool isDone => _request.isDone;
        public override bool keepWaiting => !_request.isDone;
        /// <summary>As WWW words it: the transport error, or "404 Not Found" for an HTTP error.</summary>
        public string error => !isDone || _request.error == null ? null : _request.error.Replace("HTTP/1.1 ", "");
        public byte[] bytes => _request.downloadHandler.data;
        public string text => _request.downloadHandler.text;
        public Texture2D texture { get { var t = new Texture2D(2, 2); t.LoadImage(bytes); return t; } }
        public void Dispose() => _request.Dispose();
    }

    /// <summary>A url-encoded form.</summary>
    public class WWWForm
    {
        private readonly List<string> _pairs = new List<string>();
        public void AddField(string fieldName, string value) => _pairs.Add(WebUtility.UrlEncode(fieldName) + "=" + WebUtility.UrlEncode(value ?? ""));
        public Dictionary<string, string> headers => new Dictionary<string, string> { ["Content-Type"] = "application/x-www-form-urlencoded" };
        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", _pairs));
    }
}
