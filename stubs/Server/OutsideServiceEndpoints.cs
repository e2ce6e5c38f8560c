// Stand-in for the outside services the app reports to, under the paths the app names them by (the
// Host and the tests send their hosts' requests here): Facebook's REST bug.create (the rage-shake
// report), the app-update service of Windows.Phone.Apps (an update check is told of a newer published
// version), and the crash reports of the CrashReporting library. Helper pages publish an update and
// show the reports received.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Primitives;

namespace Ralrazo.Server
{
    /// <summary>
    /// A problem report: the form fields it was sent with.
    /// </summary>
    public class BugReportRecord
    {
        public long Id { get; set; }
        public Dictionary<string, string> Fields { get; set; }
        public long Time { get; set; }
    }

    /// <summary>
    /// A version of the app published to the update service, with what its alert says and where it
    /// leads.
    /// </summary>
    public class AppUpdateRecord
    {
        public string Version { get; set; }
        public string Message { get; set; }
        public string Link { get; set; }
        public long Time { get; set; }

        public Version ParsedVersion
        {
            get
            {
                Version parsed;
                return System.Version.TryParse(Version, out parsed) ? parsed : new Version(0, 0);
            }
        }
    }

    /// <summary>
    /// An update check: the app version and product it named, and the action it was answered.
    /// </summary>
    public class UpdateCheckRecord
    {
        public string ApplicationVersion { get; set; }
        public string ProductId { get; set; }
        public int Action { get; set; }
    }

    public static class OutsideServiceEndpoints
    {
        /// <summary>
        /// Where the update client sends its checks, the URI its signature covers.
        /// </summary>
        public const string UpdateCheckUri = "https://update-service.example/v1/api/updatecheck";

        /// <summary>
        /// The update client's shared signature secret, as its source holds it.
        /// </summary>
        private const string UpdateSignatureSecret = "YOUR_SIGNATURE_SECRET";

        // UpdateAction's values: None, Hint, Alert, Block.
        private const int ActionNone = 0;
        private const int ActionAlert = 2;

        public static void Map(IEndpointRouteBuilder routes, ServerState state)
        {
            routes.MapPost("/restserver.php", context => BugCreate(context, state));
            routes.MapPost("/v1/api/updatecheck", context => UpdateCheck(context, state));
            routes.MapPost("/crash_reports/", context => CrashReport(context, state));
            routes.MapGet("/test/app_update", context => Publish(context, state));
            routes.MapGet("/test/reports", context => Reports(context, state));
        }

        /// <summary>
        /// Form method=bug.create, access_token and the report's fields (desc, info, app...): kept, and
        /// answered with the new report's id as a JSON string. Any other method, or no token, fails.
        /// </summary>
        private static async Task BugCreate(HttpContext context, ServerState state)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            if (context.Request.HasFormContentType)
            {
                IFormCollection form = await context.Request.ReadFormAsync();
                foreach (KeyValuePair<string, StringValues> field in form)
                {
                    fields[field.Key] = field.Value.ToString();
                }
            }

            string method;
            string token;
            if (!fields.TryGetValue("method", out method) || method != "bug.create")
            {
                await Api.Fail(context, "Unknown method");
                return;
            }

            if (!fields.TryGetValue("access_token", out token) || string.IsNullOrEmpty(token))
            {
                await Api.Fail(context, "An access token is required");
                return;
            }

            BugReportRecord report = state.AddBugReport(fields);
            await Api.Text(context, JsonSerializer.Serialize(report.Id.ToString(CultureInfo.InvariantCulture)), "application/json");
        }

        /// <summary>
        /// ?sg= the client's signature of the check URI; JSON {av, pi, ...}: answered {a, m, u}, an
        /// alert with the newest published version's message and link when it is newer than av, else
        /// nothing to do.
        /// </summary>
        private static async Task UpdateCheck(HttpContext context, ServerState state)
        {
            string expected = Encoding.UTF8.GetString(SHA256.HashData(Encoding.UTF8.GetBytes(UpdateSignatureSecret + UpdateCheckUri)));
            if (context.Request.Query["sg"].ToString() != expected)
            {
                context.Response.StatusCode = 403;
                return;
            }

            string version = "";
            string product = "";
            try
            {
                using (JsonDocument body = await JsonDocument.ParseAsync(context.Request.Body))
                {
                    version = Api.GetString(body, "av") ?? "";
                    product = Api.GetString(body, "pi") ?? "";
                }
            }
            catch (JsonException)
            {
                context.Response.StatusCode = 400;
                return;
            }

            Version current;
            AppUpdateRecord latest = state.LatestAppUpdate();
            bool alert = latest != null && Version.TryParse(version, out current) && latest.ParsedVersion > current;
            state.AddUpdateCheck(new UpdateCheckRecord { ApplicationVersion = version, ProductId = product, Action = alert ? ActionAlert : ActionNone });

            MemoryStream stream = new MemoryStream();
            using (Utf8JsonWriter writer = new Utf8JsonWriter(stream))
            {
                writer.WriteStartObject();
                writer.WriteNumber("a", alert ? ActionAlert : ActionNone);
                writer.WriteString("m", alert ? latest.Message : "");
                writer.WriteString("u", alert ? latest.Link : "");
                writer.WriteEndObject();
            }

            await Api.Text(context, Encoding.UTF8.GetString(stream.ToArray()), "application/json");
        }

        /// <summary>
        /// A crash report as plain text: kept.
        /// </summary>
        private static async Task CrashReport(HttpContext context, ServerState state)
        {
            string text;
            using (StreamReader reader = new StreamReader(context.Request.Body, Encoding.UTF8))
            {
                text = await reader.ReadToEndAsync();
            }

            if (text.Length == 0)
            {
                context.Response.StatusCode = 400;
                return;
            }

            state.AddCrashReport(text);
            await Api.Text(context, "ok\n", "text/plain; charset=utf-8");
        }

        /// <summary>
        /// Helper page: ?version=&amp;message=&amp;link= publishes that version of the app.
        /// </summary>
        private static Task Publish(HttpContext context, ServerState state)
        {
            string version = context.Request.Query["version"].ToString();
            Version parsed;
            if (!Version.TryParse(version, out parsed))
            {
                context.Response.StatusCode = 400;
                return Api.Text(context, "version is not a version number\n", "text/plain; charset=utf-8");
            }

            AppUpdateRecord update = state.PublishAppUpdate(version, context.Request.Query["message"].ToString(), context.Request.Query["link"].ToString());
            return Api.Text(context, "published " + update.Version + "\n", "text/plain; charset=utf-8");
        }

        /// <summary>
        /// Helper page: the problem reports (their fields) and the crash reports received, oldest first.
        /// </summary>
        private static Task Reports(HttpContext context, ServerState state)
        {
            StringBuilder text = new StringBuilder();
            foreach (BugReportRecord report in state.BugReports())
            {
                text.Append("problem report ").Append(report.Id).Append('\n');
                foreach (KeyValuePair<string, string> field in report.Fields)
                {
                    text.Append("  ").Append(field.Key).Append(": ").Append(field.Value).Append('\n');
                }
            }

            foreach (string report in state.CrashReports())
            {
                text.Append("crash report\n  ").Append(report.Replace("\n", "\n  ")).Append('\n');
            }

            return Api.Text(context, text.ToString(), "text/plain; charset=utf-8");
        }
    }
}
