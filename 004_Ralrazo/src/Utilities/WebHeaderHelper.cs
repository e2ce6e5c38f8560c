/*
 * Handles response header lines for one shared CookieContainer. Each line is split at its first
 * colon, and lines whose name starts with set-cookie are turned into cookies for the response URI.
 * HttpOnly attributes are dropped before the rebuilt cookie text goes to
 * CookieContainer.SetCookies. A CookieException from malformed cookie text is logged and the line
 * is skipped.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Ralrazo.NewCore.Logging;

namespace Ralrazo.Utilities
{
    internal class WebHeaderHelper
    {
        private readonly CookieContainer cookieContainer;
        private readonly System.Collections.Generic.Dictionary<string, List<string>> headers;

        internal WebHeaderHelper(CookieContainer cookieContainer)
        {
            if (cookieContainer == null)
            {
                throw new ArgumentNullException("Cookie container cant be null");
            }

            this.cookieContainer = cookieContainer;
            this.headers = new System.Collections.Generic.Dictionary<string, List<string>>();
        }

        /// <summary>
        /// Lines without a colon are ignored. Splitting at the first colon keeps colons inside the
        /// value, so "Set-Cookie: id=7; path=/" gives the name "set-cookie" and the value "id=7;
        /// path=/". StartsWith also matches names that only begin with set-cookie.
        /// </summary>
        internal void Add(string uri, string header)
        {
            if (header != null && header.IndexOf(':') >= 0)
            {
                int idx = header.IndexOf(':');
                string headerName = header.Substring(0, idx).Trim().ToLowerInvariant();
                string headerValue = header.Substring(idx + 1).Trim();

                if(headerName.StartsWith("set-cookie", StringComparison.CurrentCultureIgnoreCase))
                {
                    try
                    {
                        ProcessCookie(uri, headerName, headerValue);
                    }
                    catch(CookieException exception)
                    {
                        Logger.Info(exception.ToString());
                    }
                }
            }
        }

        internal void Clear()
        {
            this.headers.Clear();
        }

        /// <summary>
        /// Splits the value on ";" and rejoins the parts with ";", skipping blank parts and any
        /// part equal to HttpOnly. For example, "id=7; HttpOnly; path=/" becomes "id=7; path=/",
        /// with the original leading spaces kept.
        /// </summary>
        internal void ProcessCookie(string uri, string headerName, string headerValue)
        {
            var cookieStrings = headerValue.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            var cookie = new StringBuilder();
            string cookieString;

            for (int i = 0; i < cookieStrings.Length; i++)
            {
                cookieString = cookieStrings[i];

                if (string.IsNullOrWhiteSpace(cookieString) || cookieString.Trim().Equals("httponly", StringComparison.InvariantCultureIgnoreCase)) { continue; }
                if (cookie.Length > 0)
                {
                    cookie.Append(";");
                }
                cookie.Append(cookieString);
            }

            // SetCookies parses the rebuilt text and throws CookieException on bad cookies, which
            // Add catches. A uri that cannot be parsed makes new Uri throw instead, and that
            // exception is not caught by Add.
            cookieContainer.SetCookies(new Uri(uri), cookie.ToString());
        }
    }
}
