/*
 * Supplies platform helpers behind IModelHelper: a stored device id, hex HMAC-SHA256 signatures,
 * URL encoding, cache entry removal and response stream decoding. It also provides a static method
 * that copies per-service share tokens from a nested dictionary onto a media configuration
 * request.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Text;
using Delay;
using Ralrazo.NewCore;
using LoginAssist;
using NativeBridge;

namespace Ralrazo.Helpers
{
    public class ConcreteModelHelper : IModelHelper
    {
        /// <summary>
        /// Creates a new LocalStorageHelper on each read. The `as string` cast returns null when
        /// the stored value is not a string.
        /// </summary>
        public string DeviceID
        {
            get
            {
                var localHelper = new LocalStorageHelper();
                return localHelper.GetValue("deviceID") as string;
            }
        }

        /// <summary>
        /// Encodes the text as UTF-8 before hashing, so the same text always gives the same
        /// signature.
        /// </summary>
        public string GenerateKeyedHash(String value)
        {
            return GenerateKeyedHash(Encoding.UTF8.GetBytes(value));
        }

        /// <summary>
        /// Computes HMAC-SHA256 over the bytes, keyed with the UTF-8 bytes of the string from
        /// KeyUtil.getRalrazoString, and returns the result as hex.
        /// </summary>
        public string GenerateKeyedHash(byte[] value)
        {
            if( value == null )
            {
                throw new ArgumentNullException("input value cant be null");
            }
            
            var HMAC = new System.Security.Cryptography.HMACSHA256(Encoding.UTF8.GetBytes(KeyUtil.getRalrazoString(ClientIdentity.Secret)));
            byte[] hash = HMAC.ComputeHash(value);
            var sb = new StringBuilder();
            // Each byte becomes two lowercase hex digits, so 0x0A gives "0a" and the 32-byte hash
            // gives 64 characters.
            foreach (var by in hash)
            {
                sb.Append(by.ToString("x2"));
            }
            return sb.ToString().ToLower();
        }

        public string UrlEncodeString(string param)
        {
            return HttpUtility.UrlEncode(param);
        }

        public bool DeleteCacheEntry(string urlPath)
        {
            var wrapper = new WinInetWrapper();
            // Treats any nonzero result from the wrapper as success.
            bool retVal = wrapper.DeleteCacheEntry(urlPath) != 0;
            return retVal;
        }

        public System.IO.Stream DecodeStream(HttpWebResponse response)
        {
            // GetCompressedResponseStream is an extension method on the response that comes from
            // one of the imported namespaces.
            return response.GetCompressedResponseStream();
        }

        /// <summary>
        /// For each recognised service key in tokens, this sets that service's ShareTo flag to "1"
        /// and copies fields from its inner dictionary. Services whose keys are absent leave their
        /// request fields untouched.
        /// </summary>
        public static void SetShareTokens(Ralrazo.NewCore.Contracts.Requests.ConfigureMediaRequest request, Dictionary<string, Dictionary<string, string>> tokens)
        {
            // Key lookups are case-sensitive and must match the key strings exactly as written
            // here, including the all-lowercase key further down.
            if (tokens.ContainsKey("Facebook"))
            {
                request.ShareToFacebook = "1";
                Dictionary<string, string> fbToken = new Dictionary<string, string>();
                tokens.TryGetValue("Facebook", out fbToken);
                string fbTokenToken = string.Empty;
                // When the inner dictionary has no "token" entry, TryGetValue sets the out value
                // to null, so the request field becomes null rather than empty.
                fbToken.TryGetValue("token", out fbTokenToken);
                request.FbAccessToken = fbTokenToken;
            }
            // Besides the token, this service also copies "secret" and "username".
            if (tokens.ContainsKey("Twitter"))
            {
                request.ShareToTwitter = "1";
                Dictionary<string, string> twToken = new Dictionary<string, string>();
                tokens.TryGetValue("Twitter", out twToken);
                string twTokenToken = string.Empty;
                twToken.TryGetValue("token", out twTokenToken);
                request.TwitterAccessTokenKey = twTokenToken;
                string twSecret = string.Empty;
                twToken.TryGetValue("secret", out twSecret);
                request.TwitterAccessTokenSecret = twSecret;
                string twUser = string.Empty;
                twToken.TryGetValue("username", out twUser);
                request.TwitterUsername = twUser;
            }
            // This service copies a "token" and a "secret".
            if (tokens.ContainsKey("Tumblr"))
            {
                request.ShareToTumblr = "1";
                Dictionary<string, string> tmblrToken = new Dictionary<string, string>();
                tokens.TryGetValue("Tumblr", out tmblrToken);
                string tmblrTokenToken = string.Empty;
                tmblrToken.TryGetValue("token", out tmblrTokenToken);
                request.TumblrAccessTokenKey = tmblrTokenToken;
                string tmblrSecret = string.Empty;
                tmblrToken.TryGetValue("secret", out tmblrSecret);
                request.TumblrAccessTokenSecret = tmblrSecret;
            }
            if (tokens.ContainsKey("foursquare"))
            {
                request.ShareToFoursquare = "1";
                Dictionary<string, string> foursquareToken = new Dictionary<string, string>();
                tokens.TryGetValue("foursquare", out foursquareToken);
                string foursquareTokenToken = string.Empty;
                foursquareToken.TryGetValue("token", out foursquareTokenToken);
                request.FoursquareAccessToken = foursquareTokenToken;
            }
            // This service copies a "token" and a "secret".
            if (tokens.ContainsKey("Flickr"))
            {
                request.ShareToFlickr = "1";
                Dictionary<string, string> flickrToken = new Dictionary<string, string>();
                tokens.TryGetValue("Flickr", out flickrToken);
                string flickrTokenToken = string.Empty;
                flickrToken.TryGetValue("token", out flickrTokenToken);
                request.FlickrAccessToken = flickrTokenToken;
                string flickrSecret = string.Empty;
                flickrToken.TryGetValue("secret", out flickrSecret);
                request.FlickrAccessTokenSecret = flickrSecret;
            }
            if (tokens.ContainsKey("VKontakte"))
            {
                request.ShareToVKontakte = "1";
                Dictionary<string, string> vkToken = new Dictionary<string, string>();
                tokens.TryGetValue("VKontakte", out vkToken);
                string vkTokenToken = string.Empty;
                vkToken.TryGetValue("token", out vkTokenToken);
                request.VKontakteAccessToken = vkTokenToken;
            }
        }
    }
}
