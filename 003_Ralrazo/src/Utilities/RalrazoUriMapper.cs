/*
 * Rewrites incoming navigation URIs before navigation happens. The checks run in order on the URI
 * text, and the first matching substring wins; a URI that matches none passes through unchanged.
 */
using System;
using System.Net;
using System.Windows.Navigation;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;

namespace Ralrazo.Utilities
{
    public class RalrazoUriMapper : UriMapperBase
    {
        #region Overrides of UriMapperBase

        public override Uri MapUri(Uri uri)
        {
            string tempStr = uri.ToString();

            // A signed-out share request fails this test and falls through to the later checks.
            if (tempStr.Contains("ShareContent") && tempStr.Contains("FileId") && App.ApiModel.IsAuthenticated)
            {
                // Replace is case-sensitive and keeps the rest of the URI, including FileId, for
                // the crop page.
                var photoPath = tempStr.Replace("mainpage", "ScaleAndCropPage");
                uri = new Uri(photoPath, UriKind.Relative);
            }
            else if (uri.ToString().Contains("media"))
            {
                if (App.ApiModel.IsAuthenticated)
                {
                    var decodedUri = WebUtility.UrlDecode(tempStr);
                    // The id is whatever follows the last '=' after decoding: a decoded URI ending
                    // in id=42 gives 42.
                    var results = decodedUri.Split('=');
                    
                    uri = new Uri(string.Format("/views/photopage.xaml?id={0}", results[results.Length-1]), UriKind.Relative);
                }
                else
                {
                    uri = NavigationUtility.GetNavigationUri("/views/welcomepage.xaml");
                }
            }
            else if (uri.ToString().Contains("reset_password"))
            {
                var decodedUri = WebUtility.UrlDecode(tempStr);
                // Everything after the last '?' becomes the reset page's query.
                var results = decodedUri.Split('?');

                uri = new Uri(string.Format("/views/resetpasswordpage.xaml?{0}", results[results.Length-1]),  UriKind.Relative);
            }
            else if (tempStr.Contains("WallpaperSettings"))
            {
                uri = NavigationUtility.GetNavigationUri("/views/LockScreenSettingsPage.xaml");
            }

            return uri;
        }

        #endregion
    }
}
