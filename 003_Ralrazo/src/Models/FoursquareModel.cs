/*
 * Looks up Foursquare venues near a latitude/longitude, optionally filtered by search text, and
 * builds the OAuth login URL. GetVenuesForCoordinate either answers from a static one-entry cache
 * or sends an asynchronous GET. Its completion handler parses the JSON, reports it through the
 * stored callback and, for plain nearby lookups, refreshes the cache. The callback, position and
 * search flag live in instance fields, so one instance should run one lookup at a time; the cache
 * is shared by all instances.
 */
using System;
using System.Net;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Contracts.Responses;
using NativeBridge;

namespace Ralrazo.Models
{
    public class FoursquareModel
    {

        private const string FoursquareBaseUri = "https://venues-proxy.example/v2/";
        private const string FoursquareRedirectedUri = "https://photo-app.example/foursquare/oauth_callback/";

        /// <summary>
        /// Client id and secret as bytes, converted by KeyUtil.getRalrazoString whenever a URI is
        /// built.
        /// </summary>
        private static readonly byte[] FoursquareConsumerKey = { 0 };

        private const string V = "20120424";

        private static readonly byte[] FoursquareConsumerSecret = { 0 };

        /// <summary>
        /// Cached venues
        /// </summary>
        private static Geocoordinate cachedPosition;
        /// <summary>
        /// One-entry cache holding the last non-search result and the position it was fetched for.
        /// </summary>
        private static FoursquareResponse cachedResponse;


        private Geocoordinate currPosition;
        private Action<FoursquareResponse, Exception> callback;

        private bool isSearch;

        /// <summary>
        /// Get a list of venues
        /// </summary>
        public void GetVenuesForCoordinate(string lat, string lon, string searchQuery, Action<FoursquareResponse, Exception> asyncCallback)
        {
            if (asyncCallback == null)
            {
                throw new ArgumentNullException("asyncCallback");
            }

            callback = asyncCallback;
            currPosition = new Geocoordinate() {Lat = lat, Long = lon};
            // If cached info returns back, otherwise issue request
            if (cachedResponse != null && cachedPosition != null && cachedPosition.Lat == currPosition.Lat
                && cachedPosition.Long == currPosition.Long && string.IsNullOrEmpty(searchQuery))
            {
                // Answers synchronously on the caller's thread without any network request.
                callback(cachedResponse, null);
                callback = null;
                return;
            }

            // Asks for up to 50 venues with checkin intent. A null searchQuery is sent as an empty
            // query parameter.
            var venueRequestUri = new Uri(FoursquareBaseUri + "venues/search/" + "?ll=" + lat + "," + lon + "&limit=50&intent=checkin&query=" + Uri.EscapeDataString(searchQuery ?? string.Empty)
                + "&client_id=" + KeyUtil.getRalrazoString(FoursquareConsumerKey) + "&client_secret=" + KeyUtil.getRalrazoString(FoursquareConsumerSecret) + "&v=" + V);

            var webRequest = WebRequest.Create(venueRequestUri);
            webRequest.BeginGetResponse(GetVenuesForCoordinateCallback, webRequest);
            isSearch = !string.IsNullOrEmpty(searchQuery);
        }

        /// <summary>
        /// Holds coordinates as the strings the caller passed, so a cache hit needs exact text
        /// equality: "1.50" and "1.5" count as different positions.
        /// </summary>
        public class Geocoordinate
        {
            public string Lat;
            public string Long;
        }

        private void GetVenuesForCoordinateCallback(IAsyncResult result)
        {
            var webRequest = result.AsyncState as HttpWebRequest;
            if (webRequest == null)
                return;
            try
            {
                WebResponse webResponse = webRequest.EndGetResponse(result);
                var converter = new JsonConverter<FoursquareResponse>();
                FoursquareResponse foursquareResponse;
                try
                {
                    // A parse failure is reported on its own and returns before the cache is
                    // touched.
                    foursquareResponse = converter.Convert(webResponse.GetResponseStream());
                }
                catch (Exception parseEx)
                {
                    callback(null, parseEx);
                    callback = null;
                    return;
                }
                // The caller sees the result before it is cached.
                callback(foursquareResponse, null);
                if (!isSearch)
                {
                    // Cache the response
                    cachedPosition = currPosition;
                    cachedResponse = foursquareResponse;
                }
            }
            catch (WebException ex)
            {
                // Only WebException is caught here; other exceptions from the request escape the
                // handler.
                callback(null, ex);
            }

            callback = null;
        }

        public static Uri GetLoginUrl()
        {
            // The token response type makes the access token come back in the redirect to
            // FoursquareRedirectedUri, with no separate exchange step.
            var authorizationUri = new Uri("https://foursquare.com/oauth2/authenticate?client_id=" + KeyUtil.getRalrazoString(FoursquareConsumerKey) + "&response_type=token&redirect_uri=" +
                    FoursquareRedirectedUri, UriKind.RelativeOrAbsolute);
            return authorizationUri;
        }
    }
}
