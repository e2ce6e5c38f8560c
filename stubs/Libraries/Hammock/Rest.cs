// Stand-in for Hammock's REST client (Hammock): a request to Authority + Path, signed with the OAuth
// credentials of the request or else of the client, its answer handed to the callback when it comes.
using System.Collections.Generic;
using System.Text;
using Hammock.Authentication.OAuth;
using Hammock.Web;

namespace Hammock
{
    public delegate void RestCallback(RestRequest request, RestResponse response, object userState);

    public class RestClient
    {
        public string Authority { get; set; }

        public bool HasElevatedPermissions { get; set; }

        public OAuthCredentials Credentials { get; set; }

        public WebMethod? Method { get; set; }

        public void BeginRequest(RestRequest request, RestCallback callback)
        {
            string url = Authority.TrimEnd('/') + "/" + request.Path.TrimStart('/');
            string method = (request.Method ?? Method ?? WebMethod.Get) == WebMethod.Post ? "POST" : "GET";
            OAuthCredentials credentials = request.Credentials ?? Credentials;
            string authorization = credentials == null
                ? null
                : OAuthSigner.AuthorizationHeader(method, url, request.Parameters, credentials.ConsumerKey, credentials.ConsumerSecret,
                    credentials.Token, credentials.TokenSecret, credentials.Verifier, null, credentials.Version);
            Http.Send(method, url, request.Parameters, authorization, null).ContinueWith(task =>
            {
                // The status is dropped, so an error answer's body, or the empty one when no
                // answer came, reaches the callback as Content like a success; Hammock's
                // RestResponse also gives the StatusCode.
                var response = new RestResponse { Content = Encoding.UTF8.GetString(task.Result.Body) };
                callback(request, response, null);
            });
        }
    }

    public class RestRequest
    {
        internal readonly List<KeyValuePair<string, string>> Parameters = new List<KeyValuePair<string, string>>();

        public string Path { get; set; }

        public OAuthCredentials Credentials { get; set; }

        public WebMethod? Method { get; set; }

        public void AddParameter(string name, string value)
        {
            Parameters.Add(new KeyValuePair<string, string>(name, value));
        }
    }

    public class RestResponse
    {
        public string Content { get; internal set; }
    }
}
