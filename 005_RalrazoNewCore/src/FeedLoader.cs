/*
 * Pages through a feed: each Execute call builds a request URI from queryParams and the cursor in
 * nextID, fetches it as JSON through AsyncHttpJson, moves the cursor, then hands the response to
 * the caller. SetParameters should run first, since getFeedUri receives whatever queryParams
 * holds. After Deactivate, responses that arrive are dropped without a callback.
 */
using System;
using System.Linq;
using System.Net;
using Ralrazo.NewCore.API;
using static Ralrazo.NewCore.API.UriHelper;
using Ralrazo.NewCore.Utilities;
using Ralrazo.NewCore.ViewModels;

namespace Ralrazo.NewCore
{
    public class FeedLoader : IQuery<ItemListResponse>
    {
        private readonly Func<MediaUriParams, string, Uri> getFeedUri;
        private readonly string queryString;
        private readonly Func<Uri, WebRequest> webRequestFactory;
        /// <summary>
        /// Paging cursor passed to getFeedUri; an empty string on the first page.
        /// </summary>
        private string nextID;
        private MediaUriParams queryParams;
        private bool ignoreRequests;

        public FeedLoader(string queryString, Func<MediaUriParams, string, Uri> getFeedUri, Func<Uri, WebRequest> webRequestFactory)
        {
            this.webRequestFactory = webRequestFactory;
            this.queryString = queryString;
            this.getFeedUri = getFeedUri;
            nextID = string.Empty;
        }

        public bool SetParameters(IQueryParameters pars)
        {
            // Any other parameter type leaves queryParams null, yet the method still reports
            // success.
            queryParams = pars as MediaUriParams;
            return true;
        }

        public void Deactivate()
        {
            QueryCacheManager.Instance.CleanUp(queryString);
            ignoreRequests = true;
        }

        public void Execute(ViewModelBase viewModel, Action<ItemListResponse, Exception> asyncCallback, CacheAndCallbackBehaviour callbackBehavior = CacheAndCallbackBehaviour.CallWhenDifferent)
        {
            Uri baseUri = getFeedUri(queryParams, nextID);
            AsyncHttpJson<ItemListResponse> query = new AsyncHttpJson<ItemListResponse>(queryString, baseUri.OriginalString, callbackBehavior, CoreConstants.GeneralAgeThreshold, viewModel, webRequestFactory);
            query.Get(baseUri, (response, e) =>
            {
                // Once Deactivate has run, asyncCallback is not invoked for this response.
                if (ignoreRequests)
                {
                    return;
                }

                // A null response still reaches asyncCallback as an empty ItemListResponse,
                // together with the error.
                ItemListResponse itemListResponse = new ItemListResponse();
                if (response != null)
                {
                    itemListResponse = response;
                    // A last or empty page is passed on without moving the cursor.
                    if (!itemListResponse.MoreAvailable || itemListResponse.ResultCount <= 0)
                    {
                        asyncCallback(itemListResponse, e);
                        return;
                    }

                    // If we have an explicit next max id from the API, just pick it up
                    if (string.IsNullOrEmpty(itemListResponse.NextMaxId))
                    {
                        // Without NextMaxId, the next page starts from the id of the last item
                        // returned.
                        nextID = response.Items.Last().Id;
                    }
                    else if (string.IsNullOrEmpty(nextID) || IdNumber(itemListResponse.NextMaxId) < IdNumber(nextID))
                    {
                        nextID = itemListResponse.NextMaxId;
                    }
                }

                asyncCallback(itemListResponse, e);
            });
        }

        /// <summary>
        /// The number a media id ("pk_owner") leads with, so that "999_1" comes before "1000_1".
        /// </summary>
        private static long IdNumber(string id)
        {
            long number;
            // A leading part that does not parse gives 0, so "abc_1" sorts before any positive id.
            long.TryParse(id.Split('_')[0], out number);
            return number;
        }
    }
}
