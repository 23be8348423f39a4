// Stands in for BestHTTP's HTTPManager and HTTPProxy: the shared client, going through Proxy when set.
using System;
using System.Net;
using System.Net.Http;
using System.Threading;

namespace BestHTTP
{
    public static class HTTPManager
    {
        static HttpClient client;
        static HTTPProxy clientProxy;

        /// <summary>Null: requests go straight to the server (the machine's proxy settings are not used).</summary>
        public static HTTPProxy Proxy { get; set; }

        /// <summary>One client per proxy setting; made anew when Proxy changes.</summary>
        internal static HttpClient Client
        {
            get
            {
                if (client == null || clientProxy != Proxy)
                {
                    clientProxy = Proxy;
                    var handler = new SocketsHttpHandler { UseProxy = Proxy != null };
                    if (Proxy != null)
                        handler.Proxy = new WebProxy(Proxy.Address);
                    client = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
                }
                return client;
            }
        }
    }

    public class HTTPProxy
    {
        public HTTPProxy(Uri address)
        {
            Address = address;
        }

        public Uri Address { get; private set; }

        /// <summary>
        /// Whether plain http goes to the proxy as ordinary requests rather than through a tunnel;
        /// .NET's proxy support always does that (https is always tunnelled).
        /// </summary>
        public bool IsTransparent { get; set; }
    }
}
