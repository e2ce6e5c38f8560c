// Stand-in for Hammock's OAuth 1.0a part (Hammock.Authentication.OAuth): the credentials the app
// fills, the request-token workflow and query Flickr uses, and the HMAC-SHA1 Authorization header
// every signed request carries.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Hammock.Web;

namespace Hammock.Authentication.OAuth
{
    public enum OAuthSignatureMethod
    {
        /// <summary>
        /// Real Hammock also offers plain-text and RSA-SHA1 signing; this stub has HMAC-SHA1 alone,
        /// and the signer below uses it whatever a credentials or workflow object names.
        /// </summary>
        HmacSha1
    }

    public enum OAuthParameterHandling
    {
        /// <summary>
        /// Hammock can also put the OAuth parameters in the query or the post body; in this stub
        /// the signature always goes in the Authorization header.
        /// </summary>
        HttpAuthorizationHeader
    }

    /// <summary>
    /// Hammock's OAuthType has more values, RequestToken among them; this stub keeps only these
    /// two.
    /// </summary>
    public enum OAuthType
    {
        AccessToken,
        ProtectedResource
    }

    public class OAuthCredentials
    {
        public string ConsumerKey { get; set; }

        public string ConsumerSecret { get; set; }

        public OAuthSignatureMethod SignatureMethod { get; set; }

        public OAuthParameterHandling ParameterHandling { get; set; }

        public string Version { get; set; }

        public string Token { get; set; }

        public string TokenSecret { get; set; }

        public string Verifier { get; set; }

        public OAuthType Type { get; set; }
    }

    public class OAuthWorkflow
    {
        public string ConsumerKey { get; set; }

        public string ConsumerSecret { get; set; }

        public OAuthSignatureMethod SignatureMethod { get; set; }

        public OAuthParameterHandling ParameterHandling { get; set; }

        public string RequestTokenUrl { get; set; }

        public string Version { get; set; }

        public string CallbackUrl { get; set; }

        public OAuthWebQueryInfo BuildRequestTokenInfo(WebMethod method)
        {
            return new OAuthWebQueryInfo
            {
                Method = method,
                ConsumerKey = ConsumerKey,
                ConsumerSecret = ConsumerSecret,
                Version = Version,
                CallbackUrl = CallbackUrl
            };
        }
    }

    /// <summary>What a signed query needs to know: its method and the values it is signed with.</summary>
    public class OAuthWebQueryInfo
    {
        internal WebMethod Method { get; set; }

        internal string ConsumerKey { get; set; }

        internal string ConsumerSecret { get; set; }

        internal string Version { get; set; }

        internal string CallbackUrl { get; set; }
    }

    public class OAuthWebQuery
    {
        private readonly OAuthWebQueryInfo info;

        /// <summary>The app passes false for the flag; nothing here depends on it.</summary>
        public OAuthWebQuery(OAuthWebQueryInfo info, bool flag)
        {
            this.info = info;
        }

        public bool HasElevatedPermissions { get; set; }

        public string SilverlightUserAgentHeader { get; set; }

        public event EventHandler<WebQueryResponseEventArgs> QueryResponse;

        /// <summary>Sends the signed request; QueryResponse is raised with the answer's body when it comes.</summary>
        public void RequestAsync(string url, object userState)
        {
            string method = info.Method == WebMethod.Post ? "POST" : "GET";
            string authorization = OAuthSigner.AuthorizationHeader(method, url, new List<KeyValuePair<string, string>>(),
                info.ConsumerKey, info.ConsumerSecret, null, null, null, info.CallbackUrl, info.Version);
            Http.Send(method, url, new List<KeyValuePair<string, string>>(), authorization, SilverlightUserAgentHeader).ContinueWith(task =>
            {
                EventHandler<WebQueryResponseEventArgs> handler = QueryResponse;
                if (handler != null)
                {
                    handler(this, new WebQueryResponseEventArgs(new MemoryStream(task.Result.Body)));
                }
            });
        }
    }

    /// <summary>OAuth 1.0a request signing with HMAC-SHA1, the signature going in the Authorization header.</summary>
    internal static class OAuthSigner
    {
        public static string AuthorizationHeader(string method, string url, IList<KeyValuePair<string, string>> parameters,
            string consumerKey, string consumerSecret, string token, string tokenSecret, string verifier, string callback, string version)
        {
            var oauth = new List<KeyValuePair<string, string>>
            {
                Pair("oauth_consumer_key", consumerKey),
                Pair("oauth_nonce", Guid.NewGuid().ToString("N")),
                Pair("oauth_signature_method", "HMAC-SHA1"),
                Pair("oauth_timestamp", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString()),
                Pair("oauth_version", version ?? "1.0")
            };
            if (!string.IsNullOrEmpty(token))
            {
                oauth.Add(Pair("oauth_token", token));
            }

            if (!string.IsNullOrEmpty(verifier))
            {
                oauth.Add(Pair("oauth_verifier", verifier));
            }

            if (!string.IsNullOrEmpty(callback))
            {
                oauth.Add(Pair("oauth_callback", callback));
            }

            var uri = new Uri(url);
            var signed = new List<KeyValuePair<string, string>>(oauth);
            signed.AddRange(parameters);
            if (uri.Query.Length > 1)
            {
                foreach (string part in uri.Query.Substring(1).Split('&'))
                {
                    string[] kv = part.Split(new[] { '=' }, 2);
                    signed.Add(Pair(Uri.UnescapeDataString(kv[0]), kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : ""));
                }
            }

            string normalized = string.Join("&", signed
                .Select(p => Pair(Encode(p.Key), Encode(p.Value)))
                .OrderBy(p => p.Key, StringComparer.Ordinal).ThenBy(p => p.Value, StringComparer.Ordinal)
                .Select(p => p.Key + "=" + p.Value));
            string baseUrl = uri.GetLeftPart(UriPartial.Path);
            string baseString = method.ToUpperInvariant() + "&" + Encode(baseUrl) + "&" + Encode(normalized);
            string key = Encode(consumerSecret) + "&" + Encode(tokenSecret);
            using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(key)))
            {
                oauth.Add(Pair("oauth_signature", Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(baseString)))));
            }

            return "OAuth " + string.Join(", ", oauth.Select(p => Encode(p.Key) + "=\"" + Encode(p.Value) + "\""));
        }

        private static KeyValuePair<string, string> Pair(string key, string value)
        {
            return new KeyValuePair<string, string>(key, value);
        }

        private static string Encode(string value)
        {
            return Uri.EscapeDataString(value ?? "");
        }
    }
}
