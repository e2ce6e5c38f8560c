// Stand-in for the app's API server: the answer, signed-body and session rules all endpoints share.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Ralrazo.Server
{
    public static class Api
    {
        public const string Prefix = "/api/v1/";

        /// <summary>
        /// The key signed bodies are checked with: what the NativeBridge.KeyUtil stand-in returns for the
        /// app's secret, an empty byte array, as lowercase hex, i.e. the empty string.
        /// </summary>
        public static string SigningKey { get; } = "";

        public static Task Ok(HttpContext context, Action<Utf8JsonWriter> writeKeys)
        {
            return Write(context, 200, writer =>
            {
                writer.WriteString("status", "ok");
                if (writeKeys != null)
                {
                    writeKeys(writer);
                }
            });
        }

        public static Task Fail(HttpContext context, string message)
        {
            return Write(context, 400, writer =>
            {
                writer.WriteString("status", "fail");
                writer.WriteString("message", message);
            });
        }

        /// <summary>
        /// A refusal in an answer that is itself ok (HTTP 200): the status tells it.
        /// </summary>
        public static Task Refuse(HttpContext context, string message)
        {
            return Write(context, 200, writer =>
            {
                writer.WriteString("status", "fail");
                writer.WriteString("message", message);
            });
        }

        public static Task LoginRequired(HttpContext context)
        {
            return Fail(context, "login_required");
        }

        private static async Task Write(HttpContext context, int statusCode, Action<Utf8JsonWriter> writeKeys)
        {
            MemoryStream stream = new MemoryStream();
            using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                writer.WriteStartObject();
                writeKeys(writer);
                writer.WriteEndObject();
            }

            context.Response.StatusCode = statusCode;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength = stream.Length;
            await context.Response.Body.WriteAsync(stream.ToArray());
        }

        /// <summary>
        /// Reads the form field signed_body = "hash.json" and checks the hash. Returns the JSON, or null
        /// when it is missing or the signature does not match.
        /// </summary>
        public static async Task<JsonDocument> ReadSignedBody(HttpContext context)
        {
            if (!context.Request.HasFormContentType)
            {
                return null;
            }

            IFormCollection form = await context.Request.ReadFormAsync();
            return VerifySignedBody(form["signed_body"]);
        }

        /// <summary>
        /// Checks a signed body "hash.json" as sent (the hash is over the JSON text exactly as it
        /// follows the first dot). Returns the JSON, or null when the signature does not match.
        /// </summary>
        public static JsonDocument VerifySignedBody(string signedBody)
        {
            if (string.IsNullOrEmpty(signedBody))
            {
                return null;
            }

            int dot = signedBody.IndexOf('.');
            if (dot < 0)
            {
                return null;
            }

            string hash = signedBody.Substring(0, dot);
            string json = signedBody.Substring(dot + 1);
            if (hash != Sign(json))
            {
                return null;
            }

            try
            {
                return JsonDocument.Parse(json);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static string Sign(string text)
        {
            byte[] hash = HMACSHA256.HashData(Encoding.UTF8.GetBytes(SigningKey), Encoding.UTF8.GetBytes(text));
            return Convert.ToHexStringLower(hash);
        }

        public static string GetString(JsonDocument body, string name)
        {
            JsonElement value;
            if (body.RootElement.ValueKind == JsonValueKind.Object
                && body.RootElement.TryGetProperty(name, out value)
                && value.ValueKind == JsonValueKind.String)
            {
                return value.GetString();
            }

            return null;
        }

        /// <summary>
        /// A number sent as a JSON number or as a string of digits; null when absent or not a number.
        /// </summary>
        public static long? GetLong(JsonDocument body, string name)
        {
            JsonElement value;
            long number;
            if (body.RootElement.ValueKind == JsonValueKind.Object && body.RootElement.TryGetProperty(name, out value))
            {
                if (value.ValueKind == JsonValueKind.Number && value.TryGetInt64(out number))
                {
                    return number;
                }

                if (value.ValueKind == JsonValueKind.String && long.TryParse(value.GetString(), out number))
                {
                    return number;
                }
            }

            return null;
        }

        /// <summary>
        /// Starts the user's session: the ds_user_id/ds_user cookie pair CurrentUser reads.
        /// </summary>
        public static void SignIn(HttpContext context, UserRecord user)
        {
            context.Response.Headers.Append("Set-Cookie", "ds_user_id=" + user.Pk + "; Path=/");
            context.Response.Headers.Append("Set-Cookie", "ds_user=" + user.Username + "; Path=/");
        }

        /// <summary>
        /// The answer to a call of a user held at a checkpoint: checkpoint_required with the absolute
        /// URL of the checkpoint page, whose next= names the call.
        /// </summary>
        public static Task CheckpointRequired(HttpContext context)
        {
            string next = context.Request.Path.Value + context.Request.QueryString.Value;
            string url = BaseUrl(context) + CheckpointEndpoints.Path + "?next=" + Uri.EscapeDataString(next);
            return Write(context, 400, writer =>
            {
                writer.WriteString("status", "fail");
                writer.WriteString("message", "checkpoint_required");
                writer.WriteString("checkpoint_url", url);
            });
        }

        /// <summary>
        /// The signed-in user of the request: the pk in the ds_user_id cookie, if that pk has a live session.
        /// </summary>
        public static UserRecord CurrentUser(HttpContext context, ServerState state)
        {
            // The session is the cookie pair the server set at sign-in: it names the user by id and
            // name, and survives a restart of this server as the phone keeps it.
            long pk;
            string cookie = context.Request.Cookies["ds_user_id"];
            if (cookie == null || !long.TryParse(cookie, out pk))
            {
                return null;
            }

            UserRecord user = state.FindUser(pk);
            return user != null && string.Equals(user.Username, context.Request.Cookies["ds_user"], StringComparison.OrdinalIgnoreCase) ? user : null;
        }

        /// <summary>
        /// The signed-in user of a signed POST whose body carries nothing else. When there is none, or
        /// the signature does not match, answers the failure and gives null.
        /// </summary>
        public static async Task<UserRecord> SignedUser(HttpContext context, ServerState state)
        {
            UserRecord user = CurrentUser(context, state);
            if (user == null)
            {
                await LoginRequired(context);
                return null;
            }

            using (JsonDocument body = await ReadSignedBody(context))
            {
                if (body == null)
                {
                    await Fail(context, "invalid signature");
                    return null;
                }
            }

            return user;
        }

        /// <summary>
        /// Scheme, host and port the request was sent to, e.g. http://127.0.0.1:5080: the base of the
        /// absolute image URLs in the answers, so the client fetches them from where it asked.
        /// </summary>
        public static string BaseUrl(HttpContext context)
        {
            return context.Request.Scheme + "://" + context.Request.Host.Value;
        }

        /// <summary>
        /// The user's own picture URL, or the absolute URL of the one the server serves for them (sent
        /// or drawn; ?v= names the version after a change, so the client does not keep the old one).
        /// </summary>
        public static string ProfilePicUrl(HttpContext context, UserRecord user)
        {
            if (!string.IsNullOrEmpty(user.ProfilePicUrl))
            {
                return user.ProfilePicUrl;
            }

            return BaseUrl(context) + "/profiles/" + user.Pk + ".jpg" + (user.ProfilePicVersion > 0 ? "?v=" + user.ProfilePicVersion : "");
        }

        public static Task Html(HttpContext context, string html)
        {
            return Text(context, html, "text/html; charset=utf-8");
        }

        public static Task Text(HttpContext context, string text, string contentType)
        {
            byte[] body = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = 200;
            context.Response.ContentType = contentType;
            context.Response.ContentLength = body.Length;
            return context.Response.Body.WriteAsync(body).AsTask();
        }

        public static void WriteUser(Utf8JsonWriter writer, string name, UserRecord user, ServerState state, HttpContext context)
        {
            writer.WriteStartObject(name);
            WriteUserKeys(writer, user, state, context);
            writer.WriteEndObject();
        }

        /// <summary>
        /// An array of User objects.
        /// </summary>
        public static void WriteUsers(Utf8JsonWriter writer, string name, IEnumerable<UserRecord> users, ServerState state, HttpContext context)
        {
            writer.WriteStartArray(name);
            foreach (UserRecord user in users)
            {
                writer.WriteStartObject();
                WriteUserKeys(writer, user, state, context);
                writer.WriteEndObject();
            }

            writer.WriteEndArray();
        }

        private static void WriteUserKeys(Utf8JsonWriter writer, UserRecord user, ServerState state, HttpContext context)
        {
            writer.WriteNumber("pk", user.Pk);
            writer.WriteString("username", user.Username ?? "");
            writer.WriteString("full_name", user.FullName ?? "");
            writer.WriteString("first_name", user.FirstName ?? "");
            writer.WriteString("email", user.Email ?? "");
            writer.WriteNumber("gender", user.Gender);
            writer.WriteString("phone_number", user.PhoneNumber ?? "");
            writer.WriteString("biography", user.Biography ?? "");
            writer.WriteString("external_url", user.ExternalUrl ?? "");
            writer.WriteString("profile_pic_url", ProfilePicUrl(context, user));
            writer.WriteBoolean("is_private", user.IsPrivate);
            writer.WriteNumber("media_count", state.MediaCount(user.Pk));
            writer.WriteNumber("following_count", state.FollowingCount(user.Pk));
            writer.WriteNumber("follower_count", state.FollowerCount(user.Pk));
            writer.WriteNumber("geo_media_count", state.GeoMediaCount(user.Pk));
            writer.WriteNumber("usertags_count", state.UsertagCount(user.Pk));
            writer.WriteBoolean("usertag_review_enabled", user.UsertagReviewEnabled);
        }
    }
}
