// The phone's HTTP stack as the app's WebRequest.Create, WebRequest.CreateHttp and WebClient calls meet
// it: a response is read whole before the app gets it (Silverlight's AllowReadStreamBuffering), and the
// outside services the app calls by their own hosts reach the server stand-in. With RALRAZO_API set
// the app's own service is called over plain http, so every https request is for an outside host; it
// is sent to RALRAZO_API with the same path and query.
using System;
using System.Collections.Generic;
using System.Net;

namespace Ralrazo.Host
{
    internal sealed class PhoneNetwork : IWebRequestCreate
    {
        private static readonly HashSet<string> Registered = new HashSet<string>();
        private readonly bool outside;

        private PhoneNetwork(bool outside)
        {
            this.outside = outside;
        }

        /// <summary>
        /// Registers for the https scheme (the prefix WebRequest.CreateHttp looks up as well) and for
        /// api's host on any port: a server stand-in started after this one (the next test's) is
        /// met the same way, also by work an app left running.
        /// </summary>
        public static void Register(string api)
        {
            lock (Registered)
            {
                if (Registered.Add("https:"))
                {
                    WebRequest.RegisterPrefix("https:", new PhoneNetwork(true));
                }

                Uri server = new Uri(api);
                string prefix = server.Scheme + "://" + server.Host + ":";
                if (Registered.Add(prefix))
                {
                    WebRequest.RegisterPrefix(prefix, new PhoneNetwork(false));
                }
            }
        }

        public WebRequest Create(Uri uri)
        {
            Uri target = uri;
            if (this.outside)
            {
                string api = Environment.GetEnvironmentVariable("RALRAZO_API");
                if (string.IsNullOrEmpty(api) || !api.StartsWith("http:", StringComparison.OrdinalIgnoreCase))
                {
                    throw new WebException("No server stand-in for " + uri.Host);
                }

                target = new Uri(api.TrimEnd('/') + uri.PathAndQuery);
            }

            // An http URI: WebRequest.CreateHttp looks up the http scheme alone, which is not registered.
            HttpWebRequest request = WebRequest.CreateHttp(target);
            request.AllowReadStreamBuffering = true;
            return request;
        }
    }
}
