using System;
using System.Threading.Tasks;
using Windows.Phone.System.UserProfile;

namespace Ralrazo.Common.Phone
{
    public class LockScreenHelper
    {
        public static async Task<bool> LockHelper(string filePathOfImage, bool isAppResource)
        {
            try
            {
                // Permission is requested only when this app is not yet the lock screen provider;
                // any answer other than Granted returns false without changing the image.
                if (!LockScreenManager.IsProvidedByCurrentApplication)
                {
                    //Request the lock screen permission from the user
                    var op = await LockScreenManager.RequestAccessAsync();
                    //If app is not in a position to set lock screen, return else continue with the operation
                    if (op != LockScreenRequestResult.Granted)
                        return false;
                }
                //Choose the URI scheme for the app package or local storage
                var file = "";
                // ms-appx reads from the installed package; ms-appdata Local reads from the app's
                // local storage. filePathOfImage is appended as given.
                if (isAppResource)
                    file = "ms-appx:///";
                else
                    file = "ms-appdata:///Local/";

                //Join the paths and get the URI for the image
                var uri = file + filePathOfImage;
                //Set the image as the lock screen background
                LockScreen.SetImageUri(new Uri(uri, UriKind.Absolute));
                LockScreen.GetImageUri();
                // True means the URI was set without an exception. Any exception, including a
                // malformed URI, ends in false.
                return true;
            }
            catch (Exception)
            {
            }
            //If something has failed return a fail code
            return false;
        }
    }
}
