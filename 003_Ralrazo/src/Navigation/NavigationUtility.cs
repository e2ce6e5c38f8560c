/*
 * Builds relative navigation URIs from a base path plus URL-encoded query parameters, and splits a
 * query string back into a key/value dictionary. The two are not exact inverses: GetNavigationUri
 * trims and encodes values, while ParseQueryString decodes nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Ralrazo.NewCore.Navigation
{
    public class NavigationUtility
    {

        public static Uri GetNavigationUri(string baseUrl)
        {
            return GetNavigationUri(baseUrl, null);
        }

        public static Uri GetNavigationUri(string baseUrl, Dictionary<string, string> queryParameters)
        {
            // A null or empty base yields null rather than a URI.
            if (String.IsNullOrEmpty(baseUrl))
                return null;

            StringBuilder nextUri = new StringBuilder(baseUrl);
            if (queryParameters != null && queryParameters.Count > 0)
            {
                StringBuilder finalQueryString = new StringBuilder();

                foreach (var kvp in queryParameters)
                {
                    var key = kvp.Key;
                    var value = kvp.Value;

                    // Keys are appended unencoded; only values are trimmed and encoded, and a null
                    // value is written as empty.
                    finalQueryString.Append(key);
                    finalQueryString.Append("=");

                    if (value == null)
                    {
                            value = string.Empty;
                    }

                    finalQueryString.Append(WebUtility.UrlEncode(value.Trim()));
                    finalQueryString.Append('&');
                }

                // Drops the trailing '&'; for example {id: "4 2", tab: null} gives "id=4+2&tab=".
                var queryString = finalQueryString.ToString(0, finalQueryString.Length - 1);
                if (queryString.Length > 0)
                {
                    nextUri.Append("?");
                    nextUri.Append(queryString);
                }
            }

            return new Uri(nextUri.ToString(), UriKind.Relative);
        }

        public static Dictionary<string, string> ParseQueryString(string queryParameters)
        {
            if (String.IsNullOrEmpty(queryParameters))
            {
                return new Dictionary<string, string>();
            }

            var newQP = queryParameters;
            if (queryParameters.StartsWith("?"))
            {
                // A leading '?' is optional.
                newQP = queryParameters.Substring(1);
            }

            // Each pair splits on '='; a pair with no '=' makes data[1] throw, a duplicate key
            // makes ToDictionary throw, and for "a=b=c" only "b" is kept.
            var keyPairs = newQP.Split('&')
                .Select(s => s.Split('='));
            var result = keyPairs.ToDictionary(data => data[0], data => data[1]);
            return result;
        }
    }
}
