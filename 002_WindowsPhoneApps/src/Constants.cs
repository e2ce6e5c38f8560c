using System;
using System.Windows;

namespace Windows.Phone.Apps
{
    /// <summary>
    /// Shared keys and defaults for the update client; the settings keys are persisted, so renaming
    /// one orphans the value already stored on installed devices.
    /// </summary>
    internal class Constants
    {
        /// <summary>
        /// The uri of the API endpoint.
        /// </summary>
        public const string RequestUri = "https://update-service.example/v1/api/updatecheck";

        /// <summary>
        /// The key used by isolated storage settings to store the
        /// last update check time.
        /// </summary>
        public const string LastUpdateCheckSettingsKey = "UpdateServiceClient.LastUpdateCheck";

        /// <summary>
        /// The key used by isolated storage settings to store the
        /// flag indicating whether the auto update check is to be
        /// performed.
        /// </summary>
        public const string AutoUpdateCheckEnabledSettingsKey = "UpdateServiceClient.AutoUpdateCheckEnabled";

        /// <summary>
        /// The key used by isolated storage settings to store the
        /// number of times the default alert has been shown
        /// permits suppression of the alert the on the nth subsequent
        /// update check.
        /// </summary>
        public const string NumberOfDefaultAlertsForCurrentVersionSettingsKey = "UpdateServiceClient.NumberOfDefaultAlertsForCurrentVersion";

        /// <summary>
        /// The key used by isolated storage settings to store the
        /// last version the default alert was shown for.
        /// </summary>
        public const string LastDefaultAlertShownForVersionSettingsKey = "UpdateServiceClient.LastDefaultAlertShownForVersion";

        /// <summary>
        /// The amount of time to elapse between subsequent update checks.
        /// </summary>
        public static TimeSpan DefaultMinimumIntervalBetweenChecks { get { return TimeSpan.FromDays(1); } }

        /// <summary>
        /// The number of prompts after which the default update alert is suppressed.
        /// </summary>
        public static int DefaultSuppressDefaultUpdateAlertAfterPrompts { get { return 2; } }

    }
}
