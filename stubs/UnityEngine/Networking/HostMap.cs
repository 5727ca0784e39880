// Stand-in helper for the HTTP stand-ins (no Unity counterpart): the GAME_HOST_MAP setting and a client that reaches loopback only.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public static class HostMap
    {
        /// <summary>Rewrites the scheme, host and port of a URL whose host GAME_HOST_MAP ("host=http://127.0.0.1:port,...") lists.</summary>
        public static string Rewrite(string url)
        {
            var map = Environment.GetEnvironmentVariable("GAME_HOST_MAP");
            if (string.IsNullOrEmpty(map) || !Uri.TryCreate(url, UriKind.Absolute, out var uri)) return url;
            foreach (var entry in map.Split(','))
            {
                var i = entry.IndexOf('=');
                if (i <= 0 || !string.Equals(entry.Substring(0, i).Trim(), uri.Host, StringComparison.OrdinalIgnoreCase)) continue;
                var target = new Uri(entry.Substring(i + 1).Trim());
                var start = url.IndexOf("://", StringComparison.Ordinal) + 3;
                var end = url.IndexOfAny(new[] { '/', '?', '#' }, start);
                return target.GetLeftPart(UriPartial.Authority) + (end < 0 ? "" : url.Substring(end));
            }
            return url;
        }

        /// <summary>The client under UnityWebRequest and WWW: no proxy, no redirects, and it connects to loopback addresses only.</summary>
        internal static readonly HttpClient Http = new HttpClient(new SocketsHttpHandler
        {
            UseProxy = false,
            AllowAutoRedirect = false,
            ConnectCallback = ConnectLoopback,
        }) { Timeout = Timeout.InfiniteTimeSpan };

        private static async ValueTask<Stream> ConnectLoopback(SocketsHttpConnectionContext context, CancellationToken token)
        {
            var host = context.DnsEndPoint.Host;
            var addresses = string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase) ? new[] { IPAddress.Loopback, IPAddress.IPv6Loopback }
                : IPAddress.TryParse(host.Trim('[', ']'), out var ip) && IPAddress.IsLoopback(ip) ? new[] { ip }
                : throw new HttpRequestException("Cannot resolve destination host: " + host + " is not loopback (map it with GAME_HOST_MAP)");
            var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
            try { await socket.ConnectAsync(addresses, context.DnsEndPoint.Port, token); return new NetworkStream(socket, true); }
            catch { socket.Dispose(); throw; }
        }
    }
}
