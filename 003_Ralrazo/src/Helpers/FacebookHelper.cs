/*
 * Reads the signed-in user's name, email and pages from the Facebook Graph API with the access
 * token kept in App.SettingsModel, and writes the results back into those settings. Requests start
 * with BeginGetResponse and finish in static callbacks on the thread that completes them. The
 * action or callback to run afterwards waits in a static field between the two, so a second call
 * made before the first answer arrives replaces what the first call stored. Unlinking and turning
 * like sharing on or off go through App.ApiModel instead, with completion handlers that log
 * failures.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Contracts.DTOs;
using Ralrazo.NewCore.Logging;

namespace Ralrazo.Helpers
{
    public class FacebookHelper
    {
        public const string GraphBaseUrl = "https://graph.facebook.com/me";
        private const string UserNameUrlSuffix = "?fields=name&access_token=";
        private const string UserNameEmailUrlSuffix = "?fields=name,email&access_token=";
        private const string PagesUrlSuffix = "/accounts?access_token=";

        /// <summary>
        /// Set by GetUserName and GetUserNameEmail, run once after a successful answer and then
        /// cleared; after a WebException it stays set until the next call replaces it.
        /// </summary>
        private static Action goBackAction;
        private static Action<FacebookPagesResponse> userPagesCallback;

        /// <summary>
        /// Asks only for the name but shares UserNameEmailReceived, so FacebookEmail is also
        /// overwritten from whatever email the answer carries.
        /// </summary>
        public static void GetUserName(Action goBack = null)
        {
            goBackAction = goBack;
            var fullUrl = new Uri(GraphBaseUrl + UserNameUrlSuffix + App.SettingsModel.FacebookAccessToken);
            var facebookRequest = WebRequest.Create(fullUrl);
            facebookRequest.BeginGetResponse(UserNameEmailReceived, facebookRequest);
        }

        public static void GetUserNameEmail(Action goBack = null)
        {
            goBackAction = goBack;
            var fullUrl = new Uri(GraphBaseUrl + UserNameEmailUrlSuffix + App.SettingsModel.FacebookAccessToken);
            var facebookRequest = WebRequest.Create(fullUrl);
            facebookRequest.BeginGetResponse(UserNameEmailReceived, facebookRequest);
        }

        private static void UserNameEmailReceived(IAsyncResult result)
        {
            // AsyncState is the request passed to BeginGetResponse; anything else ends the
            // callback without touching the settings.
            var linkRequest = result.AsyncState as HttpWebRequest;

            if (linkRequest == null)
            {
                return;
            }

            try
            {
                var facebookResponse = linkRequest.EndGetResponse(result);
                var converter = new NewCore.JsonConverter<FacebookUsernameEmailResponse>();
                var username = converter.Convert(facebookResponse.GetResponseStream());
                // These writes and goBackAction run on the thread that completed the request, not
                // on the UI thread.
                App.SettingsModel.FacebookUserName = username.Name;
                App.SettingsModel.FacebookEmail = username.Email;

                if (goBackAction != null)
                {
                    goBackAction();
                }

                goBackAction = null;
            }
            catch (WebException)
            {
                Logger.Error("An error occured while getting facebook username");
            }
        }

        public static void GetUserPages(Action<FacebookPagesResponse> getUserPagesCallback)
        {
            userPagesCallback = getUserPagesCallback;

            // Same address as GraphBaseUrl plus PagesUrlSuffix, written out in full.
            var fullUrl = new Uri("https://graph.facebook.com/me/accounts?access_token=" + App.SettingsModel.FacebookAccessToken);
            var facebookRequest = WebRequest.Create(fullUrl);
            facebookRequest.BeginGetResponse(PagesReceived, facebookRequest);
        }

        private static void PagesReceived(IAsyncResult result)
        {
            var pageRequest = result.AsyncState as HttpWebRequest;

            if (pageRequest == null)
            {
                return;
            }

            try
            {
                var facebookResponse = pageRequest.EndGetResponse(result);
                var converter = new NewCore.JsonConverter<FacebookPagesResponse>();
                var pages = converter.Convert(facebookResponse.GetResponseStream());

                userPagesCallback(pages);
            }
            catch (WebException)
            {
                // The callback gets null on a WebException, so it must handle a missing result.
                userPagesCallback(null);
                Logger.Error("An error occured while getting facebook pages");
            }

            // Cleared after either outcome, so the callback of one GetUserPages call is run at
            // most once.
            userPagesCallback = null;
        }

        public static void UnlinkAccount()
        {
            // The server-side clear receives the token value before it is blanked below. The local
            // settings are cleared at once, not after ClearTokenComplete, which only logs.
            App.ApiModel.ClearFacebookToken(App.SettingsModel.FacebookAccessToken, ClearTokenComplete);
            App.SettingsModel.FacebookAccessToken = string.Empty;
            App.SettingsModel.FacebookPageAccessToken = string.Empty;
            App.SettingsModel.FacebookPageId = string.Empty;
            App.SettingsModel.FacebookUserName = string.Empty;
            App.SettingsModel.FacebookEmail = string.Empty;
            App.SettingsModel.FacebookPageName = string.Empty;
            App.SettingsModel.FacebookShareLikes = false;
        }

        private static void ClearTokenComplete(NewCore.ResponseBase response, Exception error)
        {
            if (error != null)
            {
                Logger.Error("An error occured while clearing the facbeook token on IG server");
            }
        }

        public static void EnableShareLikes()
        {
            // FacebookShareLikes becomes true only when the server call completes without error,
            // so the setting follows the server's answer.
            App.ApiModel.EnableShareLikes(App.SettingsModel.FacebookAccessToken, OpenGraphEnableActionComplete);
        }

        private static void OpenGraphEnableActionComplete(NewCore.ResponseBase response, Exception e)
        {
            if (e != null)
            {
                Logger.Error("An error occured while completing an open graph action " + e);
            }
            else
            {
                App.SettingsModel.FacebookShareLikes = true;
            }
        }

        public static void DisableShareLikes()
        {
            // Mirrors EnableShareLikes: the flag is set to false only in the error-free
            // completion.
            App.ApiModel.DisableShareLikes(App.SettingsModel.FacebookAccessToken, OpenGraphDisableActionComplete);
        }

        private static void OpenGraphDisableActionComplete(NewCore.ResponseBase response, Exception e)
        {
            if (e != null)
            {
                Logger.Error("An error occured while completing an open graph action " + e);
            }
            else
            {
                App.SettingsModel.FacebookShareLikes = false;
            }
        }

        public static Uri GetProfilePictureUri()
        {
            // Only builds the address for a 160 by 160 picture, with the token in the query; no
            // request is made here.
            var fullUrl = new Uri("https://graph.facebook.com/me/picture?height=160&width=160&access_token=" + App.SettingsModel.FacebookAccessToken);
            return fullUrl;
        }
    }
}
