/*
 * Builds the VKontakte OAuth authorize URI for the implicit token flow, asking for wall, photos
 * and offline access on the compact wap page.
 */
using NativeBridge;
using System;
using Hammock.Authentication.OAuth;
using Hammock.Silverlight.Compat;
using Hammock.Web;
using Hammock;

namespace Ralrazo.Models
{
    public class VKontakteModel
    {
        private const string VKontakteCallbackUrl = "http://api.vkontakte.ru/blank.html";
        private static readonly byte[] VKontakteClientID = { 0 };
        public static Uri GetLoginUri()
        {
            // The client id comes from KeyUtil.getRalrazoString, and the token arrives in the
            // redirect to VKontakteCallbackUrl.
            var uri =
                new Uri("https://oauth.vk.com/authorize?client_id=" + KeyUtil.getRalrazoString(VKontakteClientID) + "&scope=wall,photos,offline&redirect_uri=" +
                        VKontakteCallbackUrl + "&display=wap&response_type=token");
               

            return uri;
        }
    }
}
