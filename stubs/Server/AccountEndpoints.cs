// Stand-in for the app's API server: accounts (login, logout, sign-up, password reset and change).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Ralrazo.Server
{
    public static class AccountEndpoints
    {
        public const int MinPasswordLength = 6;
        public const int MaxUsernameLength = 30;

        private static readonly Regex UsernamePattern = new Regex("^[a-zA-Z0-9_]+$");
        private static readonly Regex EmailPattern = new Regex("^[^@\\s]+@[^@\\s]+\\.[^@\\s]{2,}$");

        public static void Map(IEndpointRouteBuilder routes, ServerState state)
        {
            routes.MapPost(Api.Prefix + "accounts/login/", context => Login(context, state));
            routes.MapGet(Api.Prefix + "accounts/logout/", context => Logout(context, state));
            routes.MapPost(Api.Prefix + "accounts/create/", context => Create(context, state));
            routes.MapPost(Api.Prefix + "accounts/send_password_reset/", context => SendPasswordReset(context, state));
            routes.MapPost(Api.Prefix + "accounts/change_password/", context => ChangePassword(context, state));
            routes.MapPost(Api.Prefix + "accounts/edit_profile/", context => EditProfile(context, state));
            routes.MapGet("/test/reset_link/{username}", context => ResetLink(context, state));
        }

        /// <summary>
        /// Why a username cannot be taken (null if it can): the app's own rules (letters, digits and
        /// underscores, not digits only), a length limit, and no other user of that name.
        /// </summary>
        public static string UsernameProblem(string username, ServerState state)
        {
            if (string.IsNullOrEmpty(username) || !UsernamePattern.IsMatch(username))
            {
                return "Usernames can only use letters, numbers and underscores.";
            }

            if (username.All(char.IsDigit))
            {
                return "Usernames can't contain only numbers.";
            }

            if (username.Length > MaxUsernameLength)
            {
                return "Usernames can have at most " + MaxUsernameLength + " characters.";
            }

            if (state.FindUserByName(username) != null)
            {
                return "This username isn't available. Please try another.";
            }

            return null;
        }

        private static string NewPasswordProblem(string password1, string password2)
        {
            if (string.IsNullOrEmpty(password1) || password1.Length < MinPasswordLength)
            {
                return "Passwords must be at least " + MinPasswordLength + " characters.";
            }

            if (password1 != password2)
            {
                return "The two passwords you entered don't match.";
            }

            return null;
        }

        private static async Task Login(HttpContext context, ServerState state)
        {
            UserRecord user;
            using (JsonDocument body = await Api.ReadSignedBody(context))
            {
                if (body == null)
                {
                    await Api.Fail(context, "invalid signature");
                    return;
                }

                user = state.FindUserByName(Api.GetString(body, "username"));
                if (user == null)
                {
                    await Api.Fail(context, "The username you entered doesn't appear to belong to an account. Please check your username and try again.");
                    return;
                }

                if (user.Password != Api.GetString(body, "password"))
                {
                    await Api.Fail(context, "The password you entered is incorrect. Please try again.");
                    return;
                }
            }

            Api.SignIn(context, user);
            await Api.Ok(context, writer => Api.WriteUser(writer, "logged_in_user", user, state, context));
        }

        private static Task Logout(HttpContext context, ServerState state)
        {
            context.Response.Headers.Append("Set-Cookie", "ds_user_id=; Path=/; Expires=Thu, 01 Jan 1970 00:00:00 GMT");
            context.Response.Headers.Append("Set-Cookie", "ds_user=; Path=/; Expires=Thu, 01 Jan 1970 00:00:00 GMT");
            return Api.Ok(context, null);
        }

        /// <summary>
        /// Multipart: signed_body = "hash.json" (the JSON not URL-encoded) of {email, username,
        /// password, device_id, guid, first_name}, ig_sig_key_version, and an optional profile_pic
        /// file. Field problems answer status ok with account_created false and errors by field (the
        /// app shows them only from a valid answer); otherwise the user is created and signed in.
        /// </summary>
        private static async Task Create(HttpContext context, ServerState state)
        {
            List<FormPart> parts = await Multipart.Read(context);
            FormPart signed = parts == null ? null : parts.FirstOrDefault(p => p.Name == "signed_body");
            FormPart picture = parts == null ? null : parts.FirstOrDefault(p => p.Name == "profile_pic" && p.Data.Length > 0);

            string username;
            string password;
            string email;
            string firstName;
            using (JsonDocument body = signed == null ? null : Api.VerifySignedBody(signed.Text))
            {
                if (body == null)
                {
                    await Api.Fail(context, "invalid signature");
                    return;
                }

                username = (Api.GetString(body, "username") ?? "").Trim();
                password = Api.GetString(body, "password") ?? "";
                email = (Api.GetString(body, "email") ?? "").Trim();
                firstName = Api.GetString(body, "first_name") ?? "";
            }

            Dictionary<string, string> errors = new Dictionary<string, string>();
            string problem = UsernameProblem(username, state);
            if (problem != null)
            {
                errors["username"] = problem;
            }

            if (password.Length < MinPasswordLength)
            {
                errors["password"] = "Passwords must be at least " + MinPasswordLength + " characters.";
            }

            if (!EmailPattern.IsMatch(email))
            {
                errors["email"] = "Enter a valid email address.";
            }
            else if (state.FindUserByEmail(email) != null)
            {
                errors["email"] = "Another account is using " + email + ".";
            }

            // The app sends a JPEG; anything else could not be served as the profile picture.
            if (picture != null && (picture.Data.Length < 3 || picture.Data[0] != 0xFF || picture.Data[1] != 0xD8 || picture.Data[2] != 0xFF))
            {
                errors["profile_pic"] = "The profile picture must be a JPEG image.";
            }

            UserRecord user = null;
            if (errors.Count == 0)
            {
                user = state.CreateUser(username, password, email, firstName);
                if (user == null)
                {
                    // Taken between the check and the creation.
                    errors["username"] = "This username isn't available. Please try another.";
                }
            }

            if (user == null)
            {
                await Api.Ok(context, writer =>
                {
                    writer.WriteBoolean("account_created", false);
                    writer.WriteStartObject("errors");
                    foreach (KeyValuePair<string, string> error in errors)
                    {
                        writer.WriteStartArray(error.Key);
                        writer.WriteStringValue(error.Value);
                        writer.WriteEndArray();
                    }

                    writer.WriteEndObject();
                });
                return;
            }

            if (picture != null)
            {
                state.SetProfilePicture(user.Pk, picture.Data);
            }

            Api.SignIn(context, user);
            await Api.Ok(context, writer =>
            {
                writer.WriteBoolean("account_created", true);
                Api.WriteUser(writer, "created_user", user, state, context);
            });
        }

        /// <summary>
        /// Signed {user_id | user_email, device_id, guid}: records a reset e-mail with a new token for
        /// the user (see ServerState.SendPasswordReset) instead of mailing it.
        /// </summary>
        private static async Task SendPasswordReset(HttpContext context, ServerState state)
        {
            UserRecord user = null;
            using (JsonDocument body = await Api.ReadSignedBody(context))
            {
                if (body == null)
                {
                    await Api.Fail(context, "invalid signature");
                    return;
                }

                long? userId = Api.GetLong(body, "user_id");
                string email = Api.GetString(body, "user_email");
                if (userId.HasValue)
                {
                    user = state.FindUser(userId.Value);
                }
                else if (!string.IsNullOrEmpty(email))
                {
                    user = state.FindUserByEmail(email) ?? state.FindUserByName(email.Trim());
                }
            }

            if (user == null)
            {
                await Api.Fail(context, "No users found");
                return;
            }

            state.SendPasswordReset(user.Pk);
            await Api.Ok(context, null);
        }

        /// <summary>
        /// Signed, two forms. With a reset token {user_id, token, device_id, guid, new_password1,
        /// new_password2}: sets the password, drops the token and signs the user in (a LoginResponse).
        /// Signed in {old_password, new_password1, new_password2}: checks the old password first.
        /// </summary>
        private static async Task EditProfile(HttpContext context, ServerState state)
        {
            UserRecord user = Api.CurrentUser(context, state);
            if (user == null)
            {
                await Api.LoginRequired(context);
                return;
            }

            using (JsonDocument body = await Api.ReadSignedBody(context))
            {
                if (body == null)
                {
                    await Api.Fail(context, "invalid signature");
                    return;
                }

                string username = Api.GetString(body, "username");
                UserRecord other = string.IsNullOrEmpty(username) ? null : state.FindUserByName(username);
                if (other != null && other.Pk != user.Pk)
                {
                    await Api.Fail(context, "This username isn't available.");
                    return;
                }

                lock (state.Lock)
                {
                    user.Username = string.IsNullOrEmpty(username) ? user.Username : username;
                    user.FirstName = Api.GetString(body, "first_name");
                    user.FullName = user.FirstName;
                    user.Email = Api.GetString(body, "email") ?? user.Email;
                    user.PhoneNumber = Api.GetString(body, "phone_number");
                    user.Biography = Api.GetString(body, "biography");
                    user.ExternalUrl = Api.GetString(body, "external_url");
                    user.Gender = (int)(Api.GetLong(body, "gender") ?? user.Gender);
                }
            }

            await Api.Ok(context, writer => Api.WriteUser(writer, "user", user, state, context));
        }

        private static async Task ChangePassword(HttpContext context, ServerState state)
        {
            string token;
            long? userId;
            string oldPassword;
            string password1;
            string password2;
            using (JsonDocument body = await Api.ReadSignedBody(context))
            {
                if (body == null)
                {
                    await Api.Fail(context, "invalid signature");
                    return;
                }

                token = Api.GetString(body, "token");
                userId = Api.GetLong(body, "user_id");
                oldPassword = Api.GetString(body, "old_password");
                password1 = Api.GetString(body, "new_password1");
                password2 = Api.GetString(body, "new_password2");
            }

            string problem;
            if (!string.IsNullOrEmpty(token))
            {
                UserRecord owner = userId.HasValue ? state.FindUser(userId.Value) : null;
                if (owner == null || !state.IsResetTokenFor(token, owner.Pk))
                {
                    await Api.Fail(context, "This password reset link is invalid or has already been used. Please ask for a new one.");
                    return;
                }

                problem = NewPasswordProblem(password1, password2);
                if (problem != null)
                {
                    await Api.Fail(context, problem);
                    return;
                }

                if (!state.ResetPassword(token, owner.Pk, password1))
                {
                    await Api.Fail(context, "This password reset link is invalid or has already been used. Please ask for a new one.");
                    return;
                }

                Api.SignIn(context, owner);
                await Api.Ok(context, writer => Api.WriteUser(writer, "logged_in_user", owner, state, context));
                return;
            }

            UserRecord user = Api.CurrentUser(context, state);
            if (user == null)
            {
                await Api.LoginRequired(context);
                return;
            }

            // This path is let through the checkpoint gate for the token form; the signed-in form
            // is held like any other call.
            if (state.IsAtCheckpoint(user.Pk))
            {
                await Api.CheckpointRequired(context);
                return;
            }

            if (user.Password != oldPassword)
            {
                await Api.Fail(context, "Your old password was entered incorrectly. Please enter it again.");
                return;
            }

            problem = NewPasswordProblem(password1, password2);
            if (problem != null)
            {
                await Api.Fail(context, problem);
                return;
            }

            state.SetPassword(user.Pk, password1);
            await Api.Ok(context, null);
        }

        /// <summary>
        /// For a person trying the app: the link of the last reset e-mail sent to the user, as text.
        /// </summary>
        private static Task ResetLink(HttpContext context, ServerState state)
        {
            string link = state.LastResetLink((string)context.Request.RouteValues["username"]);
            if (link == null)
            {
                context.Response.StatusCode = 404;
                return Task.CompletedTask;
            }

            return Api.Text(context, link + "\n", "text/plain; charset=utf-8");
        }
    }
}
