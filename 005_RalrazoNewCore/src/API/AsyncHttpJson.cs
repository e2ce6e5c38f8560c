/*
 * Sends one HTTP request per call and hands a typed answer, or an error, to a callback, reading
 * and filling QueryCacheManager as the CacheAndCallbackBehaviour asks. Get, Post and PostSigned
 * all go through Send. Send first reads the cache on the calling thread, then on a pool task sends
 * the request with the session's cookie container and a gzip header. The response body is copied
 * into a MemoryStream and converted, or parsed as a server error when the status failed. On
 * success the copy may be stored in the cache, and the callback may be skipped when nothing
 * changed. When T is string, the raw text is returned and the cache is neither read nor written.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Ralrazo.NewCore.Logging;
using Ralrazo.NewCore.Utilities;
using Ralrazo.NewCore.ViewModels;

namespace Ralrazo.NewCore.API
{
    /// <summary>
    /// One call to the service: sends the request with the session's cookies, reads the JSON (or text)
    /// answer, and answers from and fills the query cache as the behaviour asks. The callback runs on
    /// a background thread.
    /// </summary>
    /// <typeparam name="T">the answer type; string means the raw text</typeparam>
    public class AsyncHttpJson<T> where T : class
    {
        private readonly string queryName;
        private readonly string queryString;
        private readonly CacheAndCallbackBehaviour behaviour;
        /// <summary>
        /// Maximum age passed to the cache lookup.
        /// </summary>
        private readonly TimeSpan ageThreshold;
        private readonly ViewModelBase owner;
        /// <summary>
        /// Builds the request for each URI; the result is cast to HttpWebRequest, so it must
        /// produce one.
        /// </summary>
        private readonly Func<Uri, WebRequest> requestFactory;

        public AsyncHttpJson(string queryName, string queryString, CacheAndCallbackBehaviour behaviour, TimeSpan ageThreshold, ViewModelBase owner, Func<Uri, WebRequest> requestFactory)
        {
            this.queryName = queryName;
            this.queryString = queryString;
            this.behaviour = behaviour;
            this.ageThreshold = ageThreshold;
            this.owner = owner;
            this.requestFactory = requestFactory;
        }

        public void Get(Uri uri, Action<T, Exception> callback)
        {
            this.Send(uri, "GET", null, null, callback);
        }

        public void Post(Uri uri, string body, string contentType, Action<T, Exception> callback)
        {
            // A null body is sent as an empty UTF-8 body.
            this.Send(uri, "POST", Encoding.UTF8.GetBytes(body ?? string.Empty), contentType, callback);
        }

        public void Post(Uri uri, byte[] body, string contentType, Action<T, Exception> callback)
        {
            this.Send(uri, "POST", body, contentType, callback);
        }

        public void PostSigned<TReq>(Uri uri, TReq request, Action<T, Exception> callback)
        {
            // The same signed form as the login: the hash of the JSON bytes, then the JSON itself.
            byte[] json = new JsonConverter<TReq>().Convert(request);
            // The key version field is sent with the fixed value shown.
            string body = string.Format(
                CultureInfo.InvariantCulture,
                "signed_body={0}.{1}&ig_sig_key_version={2}",
                ClientIdentity.ModelHelper.GenerateKeyedHash(json),
                ClientIdentity.ModelHelper.UrlEncodeString(Encoding.UTF8.GetString(json, 0, json.Length)),
                "99");
            this.Post(uri, body, ContentType.FormEncodedWithCharset, callback);
        }

        private void Send(Uri uri, string method, byte[] body, string contentType, Action<T, Exception> callback)
        {
            MemoryStream cached = null;
            bool cacheHit = false;
            // Only these three behaviours consult the cache before the request.
            bool readsCache = this.behaviour == CacheAndCallbackBehaviour.AlwaysCall
                || this.behaviour == CacheAndCallbackBehaviour.CallWhenDifferent
                || this.behaviour == CacheAndCallbackBehaviour.RefreshIfNeededAndIgnoreCallbackIfExpired;
            if (readsCache && typeof(T) != typeof(string))
            {
                // The callback and a ref slot go to the cache: the result marks a hit, and cached
                // receives the stored stream for the later comparison.
                cacheHit = QueryCacheManager.Instance.Retrieve<T>(this.queryName, this.queryString, this.ageThreshold, callback, true, ref cached);
                if (cacheHit && this.behaviour == CacheAndCallbackBehaviour.RefreshIfNeededAndIgnoreCallbackIfExpired)
                {
                    // With this behaviour a cache hit ends the call; no request is sent.
                    return;
                }
            }

            Task.Run(() =>
            {
                T result = null;
                Exception error = null;
                MemoryStream answer = null;
                try
                {
                    HttpWebRequest request = (HttpWebRequest)this.requestFactory(uri);
                    request.Method = method;
                    // Every request shares the session's cookie container, so cookies set by the
                    // server carry to later calls.
                    request.CookieContainer = ConcreteRalrazoModel.Token.SessionCookieContainer;
                    if (ClientIdentity.UserAgent != null)
                    {
                        request.UserAgent = ClientIdentity.UserAgent;
                    }

                    request.Headers["Accept-Encoding"] = "gzip";
                    if (body != null)
                    {
                        request.ContentType = contentType;
                        using (Stream requestStream = request.GetRequestStream())
                        {
                            requestStream.Write(body, 0, body.Length);
                        }
                    }

                    HttpWebResponse response;
                    bool failed = false;
                    try
                    {
                        response = (HttpWebResponse)request.GetResponse();
                    }
                    catch (WebException ex)
                    {
                        // An HTTP error status still has a body worth reading; only failures with
                        // no response at all go to the outer catch.
                        response = ex.Response as HttpWebResponse;
                        if (response == null)
                        {
                            throw;
                        }

                        error = ex;
                        failed = true;
                    }

                    using (response)
                    using (Stream responseStream = ClientIdentity.ModelHelper.DecodeStream(response))
                    {
                        // The body is copied into memory, so it can be read several times after
                        // the response is disposed.
                        answer = QueryCacheManager.DuplicateStream(responseStream);
                    }

                    if (failed)
                    {
                        // The server's own error replaces the WebException when the body parses as
                        // one; a failed response may still carry a partly usable result.
                        error = ReadServerError(answer) ?? error;
                        result = typeof(T) == typeof(string) ? null : TryConvert(answer);
                    }
                    else
                    {
                        result = Convert(answer);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(string.Format("{0} failed: {1}", this.queryName, ex.Message));
                    result = null;
                    error = ex;
                }

                // Only successful answers are cached, and never for DontCache, NetworkOnly or
                // string.
                if (error == null && this.behaviour != CacheAndCallbackBehaviour.DontCache && this.behaviour != CacheAndCallbackBehaviour.NetworkOnly && typeof(T) != typeof(string))
                {
                    // CompareStreams is true when the two differ.
                    bool differs = !cacheHit || QueryCacheManager.CompareStreams(cached, answer);
                    // Conversion left the stream at its end; rewinding lets Store read it whole.
                    answer.Position = 0;
                    QueryCacheManager.Instance.Store(this.queryName, this.queryString, answer);
                    // The cache is updated even when the callback is skipped because the answer
                    // was unchanged.
                    if (this.behaviour == CacheAndCallbackBehaviour.CallWhenDifferent && !differs)
                    {
                        return;
                    }
                }

                // Runs on the pool thread, not the UI thread, also for errors.
                callback(result, error);
            });
        }

        private static T Convert(MemoryStream answer)
        {
            // Rewinds first, because the same stream may already have been read.
            answer.Position = 0;
            if (typeof(T) == typeof(string))
            {
                // For string, the body is returned as raw text with no JSON parsing.
                return (T)(object)new StreamReader(answer).ReadToEnd();
            }

            return new JsonConverter<T>().Convert(answer);
        }

        private static T TryConvert(MemoryStream answer)
        {
            try
            {
                return Convert(answer);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Tries the single-error shape, then the multiple-error shape, rewinding before each try;
        /// returns null if neither parses.
        /// </summary>
        private static ServerException ReadServerError(MemoryStream answer)
        {
            try
            {
                answer.Position = 0;
                return new ServerException(new JsonConverter<ServerErrorResponse>().Convert(answer));
            }
            catch (Exception)
            {
            }

            try
            {
                answer.Position = 0;
                return new ServerException(new JsonConverter<MultipleServerErrorResponse>().Convert(answer));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
