// Stand-in for the app's API server: push notifications (device registration, the preferences form,
// and a toast to each registered phone when the user has news). A phone's device token is its push
// channel URI; the toast is POSTed there in the push service's form (see the phone stand-in's
// Microsoft.Phone.Notification, whose loopback listener stands in for the push service).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Ralrazo.Server
{
    public static class PushEndpoints
    {
        /// <summary>
        /// Each preference: its form key, its label and its choices (value, label). A user who never
        /// chose gets the last choice.
        /// </summary>
        private static readonly Tuple<string, string, Tuple<string, string>[]>[] Preferences =
        {
            Preference("likes", "Likes", Choice("1", "Off"), Choice("2", "From people I follow"), Choice("3", "From everyone")),
            Preference("comments", "Comments", Choice("1", "Off"), Choice("2", "From people I follow"), Choice("3", "From everyone")),
            Preference("followers", "New followers", Choice("1", "Off"), Choice("3", "From everyone")),
            Preference("contact_joined", "Friends joining", Choice("1", "Off"), Choice("3", "All new friends")),
            Preference("user_tagged", "Photos of you", Choice("1", "Off"), Choice("2", "From people I follow"), Choice("3", "From everyone")),
        };

        private static readonly HttpClient PushClient = new HttpClient();

        public static void Map(IEndpointRouteBuilder routes, ServerState state)
        {
            state.NewsAdded += entry => Notify(state, entry);
            routes.MapPost(Api.Prefix + "push/register/", context => Register(context, state));
            routes.MapGet("/push/preferences/", context => ShowPreferences(context, state));
            routes.MapPost("/push/preferences/", context => EditPreferences(context, state));
        }

        private static Tuple<string, string, Tuple<string, string>[]> Preference(string key, string label, params Tuple<string, string>[] choices)
        {
            return Tuple.Create(key, label, choices);
        }

        private static Tuple<string, string> Choice(string value, string label)
        {
            return Tuple.Create(value, label);
        }

        /// <summary>
        /// Body device_type=...&device_token=...; the token is the rest of the body, taken as sent
        /// (the client does not escape it, and a push URI may hold '&').
        /// </summary>
        private static async Task Register(HttpContext context, ServerState state)
        {
            UserRecord user = Api.CurrentUser(context, state);
            if (user == null)
            {
                await Api.LoginRequired(context);
                return;
            }

            string body;
            using (StreamReader reader = new StreamReader(context.Request.Body, Encoding.UTF8))
            {
                body = await reader.ReadToEndAsync();
            }

            string deviceType = "";
            string deviceToken = "";
            int token = body.IndexOf("device_token=", StringComparison.Ordinal);
            string head = token >= 0 ? body.Substring(0, token) : body;
            if (token >= 0)
            {
                deviceToken = body.Substring(token + "device_token=".Length);
            }

            foreach (string pair in head.Split('&'))
            {
                if (pair.StartsWith("device_type=", StringComparison.Ordinal))
                {
                    deviceType = WebUtility.UrlDecode(pair.Substring("device_type=".Length));
                }
            }

            if (deviceToken.Length == 0)
            {
                await Api.Fail(context, "device_token is required");
                return;
            }

            state.RegisterPushDevice(user.Pk, deviceType, deviceToken);
            await Api.Ok(context, null);
        }

        /// <summary>
        /// Sends the news as a toast (the actor's name, what they did) to the phones of the user it is
        /// for, and of the users a comment mentions, unless their preference for it is off (1) or is
        /// people they follow (2) and they do not follow the actor. A phone that does not answer is
        /// skipped.
        /// </summary>
        private static void Notify(ServerState state, EventRecord entry)
        {
            UserRecord actor = state.FindUser(entry.ActorPk);
            if (actor == null)
            {
                return;
            }

            List<Tuple<long, string, string>> news = new List<Tuple<long, string, string>>();
            switch (entry.Kind)
            {
                case EventKind.Follow:
                    news.Add(Tuple.Create(entry.TargetPk, "followers", "started following you."));
                    break;
                case EventKind.FollowRequest:
                    news.Add(Tuple.Create(entry.TargetPk, "followers", "wants to follow you."));
                    break;
                case EventKind.Like:
                    news.Add(Tuple.Create(entry.TargetPk, "likes", "liked your photo."));
                    break;
                case EventKind.UserTag:
                    news.Add(Tuple.Create(entry.TargetPk, "user_tagged", "took a photo of you."));
                    break;
                case EventKind.Comment:
                    news.Add(Tuple.Create(entry.TargetPk, "comments", "commented: " + entry.Text));
                    foreach (Match mention in Regex.Matches(entry.Text ?? "", "@([A-Za-z0-9_.]+)"))
                    {
                        UserRecord mentioned = state.FindUserByName(mention.Groups[1].Value);
                        if (mentioned != null && mentioned.Pk != entry.TargetPk)
                        {
                            news.Add(Tuple.Create(mentioned.Pk, "comments", "mentioned you in a comment: " + entry.Text));
                        }
                    }

                    break;
            }

            foreach (Tuple<long, string, string> item in news)
            {
                string preference = state.PushPreference(item.Item1, item.Item2, "3");
                if (item.Item1 == actor.Pk || preference == "1" || (preference == "2" && !state.IsFollowing(item.Item1, actor.Pk)))
                {
                    continue;
                }

                string toast = "<?xml version=\"1.0\" encoding=\"utf-8\"?><wp:Notification xmlns:wp=\"WPNotification\"><wp:Toast>"
                    + "<wp:Text1>" + WebUtility.HtmlEncode(actor.Username) + "</wp:Text1>"
                    + "<wp:Text2>" + WebUtility.HtmlEncode(item.Item3) + "</wp:Text2>"
                    + "<wp:Param>/views/mainpage.xaml</wp:Param></wp:Toast></wp:Notification>";
                foreach (Tuple<string, string> device in state.PushDevices(item.Item1))
                {
                    Uri channel;
                    if (device.Item1 == "windowsphone" && Uri.TryCreate(device.Item2, UriKind.Absolute, out channel))
                    {
                        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, channel) { Content = new StringContent(toast, Encoding.UTF8, "text/xml") };
                        request.Headers.Add("X-WindowsPhone-Target", "toast");
                        request.Headers.Add("X-NotificationClass", "2");
                        PushClient.SendAsync(request).ContinueWith(sent => sent.Exception);
                    }
                }
            }
        }

        private static Task ShowPreferences(HttpContext context, ServerState state)
        {
            UserRecord user = Api.CurrentUser(context, state);
            if (user == null)
            {
                return Api.LoginRequired(context);
            }

            return Api.Html(context, PreferencesPage(state, user));
        }

        /// <summary>
        /// Form key=value (one or more pairs): stores each known key with one of its choices, then
        /// answers the page again.
        /// </summary>
        private static async Task EditPreferences(HttpContext context, ServerState state)
        {
            UserRecord user = Api.CurrentUser(context, state);
            if (user == null)
            {
                await Api.LoginRequired(context);
                return;
            }

            if (context.Request.HasFormContentType)
            {
                IFormCollection form = await context.Request.ReadFormAsync();
                foreach (Tuple<string, string, Tuple<string, string>[]> preference in Preferences)
                {
                    string value = form[preference.Item1].ToString();
                    if (preference.Item3.Any(c => c.Item1 == value))
                    {
                        state.SetPushPreference(user.Pk, preference.Item1, value);
                    }
                }
            }

            await Api.Html(context, PreferencesPage(state, user));
        }

        /// <summary>
        /// A form of radio inputs, one group a preference, the user's current choice checked.
        /// </summary>
        private static string PreferencesPage(ServerState state, UserRecord user)
        {
            StringBuilder html = new StringBuilder();
            html.Append("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"/><title>Push notifications</title></head><body>\n");
            html.Append("<form method=\"post\" action=\"/push/preferences/\">\n");
            foreach (Tuple<string, string, Tuple<string, string>[]> preference in Preferences)
            {
                string current = state.PushPreference(user.Pk, preference.Item1, preference.Item3.Last().Item1);
                html.Append("<fieldset><legend>").Append(WebUtility.HtmlEncode(preference.Item2)).Append("</legend>\n");
                foreach (Tuple<string, string> choice in preference.Item3)
                {
                    string id = preference.Item1 + "_" + choice.Item1;
                    html.Append("<input type=\"radio\" id=\"").Append(id).Append("\" name=\"").Append(preference.Item1)
                        .Append("\" value=\"").Append(choice.Item1).Append("\"");
                    if (choice.Item1 == current)
                    {
                        html.Append(" checked=\"checked\"");
                    }

                    html.Append("/><label for=\"").Append(id).Append("\">").Append(WebUtility.HtmlEncode(choice.Item2)).Append("</label>\n");
                }

                html.Append("</fieldset>\n");
            }

            html.Append("</form>\n</body></html>\n");
            return html.ToString();
        }
    }
}
