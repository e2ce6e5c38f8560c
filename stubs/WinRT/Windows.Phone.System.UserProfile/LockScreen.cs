// Stand-in for Windows.Phone.System.UserProfile: whether this app provides the lock screen, asking
// the user for it, and the lock screen image. Kept in memory for the run.
using System;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Phone.System.UserProfile
{
    public enum LockScreenRequestResult
    {
        Denied,
        Granted
    }

    public static class LockScreenManager
    {
        public static bool IsProvidedByCurrentApplication { get; private set; }

        /// <summary>
        /// Asks the user whether this app may change the lock screen; true is yes. The Host sets
        /// it; unset, the user says yes.
        /// </summary>
        public static Func<bool> AskUser { get; set; }

        public static IAsyncOperation<LockScreenRequestResult> RequestAccessAsync()
        {
            if (!IsProvidedByCurrentApplication)
            {
                IsProvidedByCurrentApplication = AskUser == null || AskUser();
            }

            var result = IsProvidedByCurrentApplication ? LockScreenRequestResult.Granted : LockScreenRequestResult.Denied;
            return new TaskAsyncOperation<LockScreenRequestResult>(Task.FromResult(result));
        }
    }

    public static class LockScreen
    {
        private static Uri imageUri;

        public static void SetImageUri(Uri uri)
        {
            imageUri = uri;
        }

        public static Uri GetImageUri()
        {
            return imageUri;
        }
    }
}
