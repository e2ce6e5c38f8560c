/*
 * Checks a remote service for an app update and reports the outcome through static events raised
 * on the UI thread. CheckAsync queues work on the thread pool. For manual checks, or when the
 * frequency, network, power and enabled checks pass, that work builds a UTF-8 body from device and
 * manifest data and starts an asynchronous POST to the signed request URI. PostDataStreamCallback
 * then PostDataResponseCallback carry the request on, sharing the static request field and the two
 * query flags; the flags are cleared once the response is handled or an error goes through
 * InvokeError. The last check time and per-version alert counts persist in isolated storage
 * settings.
 */
using System.Net;
using System.IO;
using System.Text;
using System.Runtime.Serialization.Json;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Phone.Info;
using System.Globalization;
using Microsoft.Phone.Tasks;
using System.Windows;
using Microsoft.Xna.Framework;
using System;
using System.Threading;
using Microsoft.Phone.Net.NetworkInformation;
using Windows.Phone.Apps.Core;


namespace Windows.Phone.Apps
{
    public static class UpdateServiceClient
    {
        #region Private Fields

        /// <summary>
        /// One browser task, reused by every accepted default alert to open the update URI from the
        /// response.
        /// </summary>
        static WebBrowserTask webBrowserTask = null;
        /// <summary>
        /// Set on the worker thread once a request is started, and cleared in the response
        /// callback's finally block or in InvokeError; while it is set, CheckAsync raises
        /// UpdateCheckError instead of queuing work.
        /// </summary>
        static bool isQueryInProgress = false;
        /// <summary>
        /// Lets ShouldShowDefaultUpdateAlert show the alert for a manual check even after the
        /// prompt limit is passed; it is reset together with isQueryInProgress.
        /// </summary>
        static bool currentQueryIsManualUpdateCheck = false;
        /// <summary>
        /// The callbacks reach the in-flight request through this field, because the async state
        /// carries only the body bytes, or null for the response step.
        /// </summary>
        static WebRequest request;

        #endregion

        #region Ctor and Events

        /// <summary>
        /// Runs before any member of the class is first used, so every default is in place before
        /// CheckAsync can read it.
        /// </summary>
        static UpdateServiceClient()
        {
            webBrowserTask = new WebBrowserTask();
            CheckOnBatteryPower = true;
            CheckOnCellularData = true;
            ShowDefaultUpdateAlert = true;
            MinimumIntervalBetweenChecks = Constants.DefaultMinimumIntervalBetweenChecks;
            SuppressDefaultUpdateAlertAfterPrompts = Constants.DefaultSuppressDefaultUpdateAlertAfterPrompts;
        }
        /// <summary>
        /// Raised on the UI thread with the parsed response whenever the default alert is not shown
        /// for it, including Alert responses whose alert is suppressed.
        /// </summary>
        public static event System.EventHandler<UpdateEventArgs> UpdateCheckCompleted;
        /// <summary>
        /// The response passed here carries only a Message: either the exception text, or the
        /// in-progress notice when a check is already running.
        /// </summary>
        public static event System.EventHandler<UpdateEventArgs> UpdateCheckError;
        /// <summary>
        /// Raised after the user dismisses the default alert, with the chosen button in
        /// DefaultAlertActionResult.
        /// </summary>
        public static event System.EventHandler<UpdateEventArgs> DefaultUpdateAlertActioned;

        #endregion

        #region Properties

        /// <summary>
        /// If ShowDefaultUpdateAlert is true, then a standard system MessageBox will
        /// be displayed when UpdateResponse.Action == UpdateAction.Alert.
        /// Defaults to true.
        /// </summary>
        public static bool ShowDefaultUpdateAlert { get; set; }

        /// <summary>
        /// This property is used to suppress the default alert.  After this many ignored iterations, the alert
        /// will no longer show until a new update is published.  
        /// Defaults to two
        /// </summary>
        public static int SuppressDefaultUpdateAlertAfterPrompts { get; set; }

        /// <summary>
        /// Check for the latest update while running on battery power.
        /// True by default.
        /// </summary>
        public static bool CheckOnBatteryPower { get; set; }

        /// <summary>
        /// Check for the latest update if on cellular data.
        /// True by default.
        /// </summary>
        public static bool CheckOnCellularData { get; set; }

        /// <summary>
        /// The minimum interval between performing update checks.
        /// One day by default.
        /// </summary>
        public static TimeSpan MinimumIntervalBetweenChecks { get; set; }

        /// <summary>
        /// The application's version as declared in the manifest.
        /// </summary>
        public static string ApplicationVersion
        {
            get
            {
                // Each access reopens and parses the manifest; a blank attribute comes back as an
                // empty string.
                return GetManifestAppAttributeValue("Version");
            }
        }

        /// <summary>
        /// The application's ProductID (Guid) in the Windows Phone Application Marketplace.
        /// </summary>
        public static string ProductId
        {
            get
            {
                return GetManifestAppAttributeValue("ProductID");
            }
        }

        /// <summary>
        /// The last time an update check was performed (requested).
        /// </summary>
        public static DateTime? LastUpdateCheck
        {
            get
            {
                // Yields null when the setting is missing, unreadable or not a DateTime, and
                // RestrictionsPass treats that as never checked.
                return SettingsHelper.Get(Constants.LastUpdateCheckSettingsKey) as DateTime?;
            }
        }

        /// <summary>
        /// Determines whether the automatic update check is performed.
        /// </summary>
        public static bool AutoUpdateCheckEnabled
        {
            get
            {
               // A missing or non-bool setting counts as enabled, so automatic checks run until
               // this is explicitly set to false.
               return (SettingsHelper.Get(Constants.AutoUpdateCheckEnabledSettingsKey) as bool?) ?? true;
            }
            set
            {

                SettingsHelper.Set(Constants.AutoUpdateCheckEnabledSettingsKey, value);
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Asynchronously checks whether an update is available. Fires the appropriate event
        /// when complete.
        /// </summary>
        /// <param name="isManualUpdateCheck">determines whether AutoUpdateCheckEnabled effects the query</param>
        public static void CheckAsync(bool isManualUpdateCheck = false)
        {
            try
            {
                // When a query is already running, no work is queued and the caller learns of it
                // only through UpdateCheckError.
                if (!isQueryInProgress)
                {
                    ThreadPool.QueueUserWorkItem(o =>
                    {
                        try
                        {
                            // A manual check skips both the restrictions and the enabled setting;
                            // an automatic one needs both, with RestrictionsPass evaluated first.
                            if (isManualUpdateCheck || (RestrictionsPass() && AutoUpdateCheckEnabled))
                            {

                                // Stored before the request starts so
                                // ShouldShowDefaultUpdateAlert, called later from the response
                                // callback, can read it.
                                currentQueryIsManualUpdateCheck = isManualUpdateCheck;
                                isQueryInProgress = true;

                                var data = BuildPostData();

                                // The signature is a hash over the full URI string, appended as an
                                // extra query parameter.
                                request = WebRequest.Create(new Uri(Constants.RequestUri).AppendSignature());
                                request.Method = "POST";
                                request.ContentType = "application/json";
                                // The body bytes travel as the async state so
                                // PostDataStreamCallback can write them without another shared
                                // field.
                                request.BeginGetRequestStream(PostDataStreamCallback, data);

                                // Stored once the request has been started, so a later
                                // asynchronous failure still delays the next automatic check by
                                // MinimumIntervalBetweenChecks.
                                SettingsHelper.Set(Constants.LastUpdateCheckSettingsKey, DateTime.UtcNow);
                            }
                        }
                        catch (Exception e)
                        {
                            // Exceptions from BuildPostData, manifest reading or request creation
                            // all surface here as UpdateCheckError.
                            InvokeError(e);
                        }
                    });
                }
                else
                {
                    if (UpdateCheckError != null)
                    {
                        // Dispatched so handlers run on the UI thread, like every other event this
                        // class raises.
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                            UpdateCheckError.Invoke(null, new UpdateEventArgs(new UpdateResponse { Message = "API call already in progress" })));
                    }
                }
            }
            catch (Exception e)
            {
                InvokeError(e);
            }
        }

        #endregion

        #region Private methods

        #region Network

        static void PostDataStreamCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                var data = (byte[])asynchronousResult.AsyncState;
                using (var postDataStream = request.EndGetRequestStream(asynchronousResult))
                {
                    postDataStream.Write(data, 0, data.Length);
                    postDataStream.Close();
                }
                // The response is requested only after the whole body has been written and the
                // stream closed.
                request.BeginGetResponse(PostDataResponseCallback, null);
            }
            catch (Exception e)
            {
                InvokeError(e);
            }
        }

        static void PostDataResponseCallback(System.IAsyncResult result)
        {
            try
            {
                // If getting, reading or parsing the response fails, the catch reports an error,
                // and the finally block still clears both flags.
                var webResponse = request.EndGetResponse(result);
                var serializer = new DataContractJsonSerializer(typeof(UpdateResponse));

                using (var stream = webResponse.GetResponseStream())
                {
                    // A null result raises no event at all, though the flags are still cleared
                    // below.
                    var apiResponse = (UpdateResponse)serializer.ReadObject(stream);

                    if (apiResponse != null)
                    {
                        // The default alert needs all three conditions: it is not suppressed,
                        // Action is Alert, and Uri is not blank; otherwise the response goes to
                        // UpdateCheckCompleted.
                        if (ShouldShowDefaultUpdateAlert() && apiResponse.Action == UpdateAction.Alert && !string.IsNullOrWhiteSpace(apiResponse.Uri))
                        {
                            //Queue the default alert for display on the UI thread
                            Deployment.Current.Dispatcher.BeginInvoke(() =>
                            {
                                // The count is recorded whichever button is pressed, so Cancel
                                // also moves the alert toward suppression.
                                var result1 = MessageBox.Show(AppResources.DefaultAlertText, AppResources.DefaultAlertTitle, MessageBoxButton.OKCancel);
                                RecordDefaultAlertShown();

                                //Allow the user to retrieve the default alert result
                                if(DefaultUpdateAlertActioned != null)
                                {
                                    DefaultUpdateAlertActioned.Invoke(null, new UpdateEventArgs(apiResponse) { DefaultAlertActionResult = result1 });
                                }

                                //Perform action, if necessary
                                if (result1 == MessageBoxResult.OK)
                                {
                                    // RelativeOrAbsolute accepts whatever URI string the response
                                    // supplied.
                                    webBrowserTask.Uri = new Uri(apiResponse.Uri, UriKind.RelativeOrAbsolute);
                                    webBrowserTask.Show();
                                }
                            });
                        }
                        else if (UpdateCheckCompleted != null)
                        {
                            //Fire UpdateCheckCompleted on UI thread.
                            Deployment.Current.Dispatcher.BeginInvoke(() =>
                                UpdateCheckCompleted.Invoke(null, new UpdateEventArgs(apiResponse)));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                InvokeError(e);
            }
            finally
            {
                // This runs while the alert is only queued on the dispatcher, so a new check can
                // start while the alert is still on screen.
                isQueryInProgress = false;
                currentQueryIsManualUpdateCheck = false;
            }
        }

        static byte[] BuildPostData()
        {
            // TryParse writes 0 when parsing fails, so an unparsable memory value is sent as 0.
            int totalMemory = int.MinValue;
            int.TryParse(DeviceExtendedProperties.GetValue("DeviceTotalMemory").ToString(), out totalMemory);
            var post = new UpdateParameters
            {
                DeviceManufacturer = DeviceStatus.DeviceManufacturer,
                DeviceName = DeviceStatus.DeviceName,
                DeviceCulture = CultureInfo.CurrentUICulture.Name.ToLowerInvariant(),
                FirmwareVersion = DeviceStatus.DeviceFirmwareVersion,
                HardwareVersion = DeviceStatus.DeviceHardwareVersion,
                ProductId = ProductId,
                ApplicationVersion = ApplicationVersion,
                DeviceTotalMemory = totalMemory
            };

            // The body is whatever UpdateParameters.ToString produces, encoded as UTF-8 to match
            // the JSON content type.
            string serialized = post.ToString();
            var bytes = Encoding.UTF8.GetBytes(serialized);

            return bytes;
        }
        #endregion

        #region Logic

        static string GetManifestAppAttributeValue(string attribute)
        {
            using (var stream = TitleContainer.OpenStream("WMAppManifest.xml"))
            {
                var wmAppManifestXDoc = XElement.Load(stream);
                // Only the first App element is used; when none exists, FirstOrDefault gives null,
                // which becomes an empty string below.
                var value = wmAppManifestXDoc.Descendants("App").Select(app => app.Attribute(attribute).Value).FirstOrDefault();
                if (string.IsNullOrWhiteSpace(value))
                {
                    return string.Empty;
                }
                return value;
            }
        }

        static bool ShouldShowDefaultUpdateAlert()
        {
            var doNotShowAlert = false;

            var lastVersion = SettingsHelper.Get(Constants.LastDefaultAlertShownForVersionSettingsKey) as string;
            var numTimesShown = SettingsHelper.Get(Constants.NumberOfDefaultAlertsForCurrentVersionSettingsKey) as int?;

            //If we have enough data...
            if (lastVersion == ApplicationVersion && numTimesShown != null)
            {
                // Suppression needs a count above the limit, so with the default limit of 2 the
                // alert shows at stored counts null, 1 and 2 and is hidden at 3, for automatic
                // checks only.
                if (numTimesShown > SuppressDefaultUpdateAlertAfterPrompts && numTimesShown != null && !currentQueryIsManualUpdateCheck)
                {
                    doNotShowAlert = true;
                }
            }

            // Setting ShowDefaultUpdateAlert to false hides the alert whatever the stored counts
            // are.
            return ShowDefaultUpdateAlert && !doNotShowAlert;
        }

        static void RecordDefaultAlertShown()
        {
            var lastVersion = SettingsHelper.Get(Constants.LastDefaultAlertShownForVersionSettingsKey) as string;
            var numTimesShown = SettingsHelper.Get(Constants.NumberOfDefaultAlertsForCurrentVersionSettingsKey) as int?;
            // The count restarts at 1 unless the stored version matches; for example, stored "1.0"
            // with count 3 and a current version of "1.1" saves 1 with "1.1".
            int? newCount = 1;

            //If we have enough data...
            if (lastVersion == ApplicationVersion && numTimesShown != null)
            {
                newCount = numTimesShown + 1;
            }


            //If they upgraded to a new version (they haven't seen the alert for this version before) then reset
            //the count
            SettingsHelper.Set(Constants.LastDefaultAlertShownForVersionSettingsKey, UpdateServiceClient.ApplicationVersion);

            SettingsHelper.Set(Constants.NumberOfDefaultAlertsForCurrentVersionSettingsKey, newCount);

        }

        static bool RestrictionsPass()
        {
            //Check for frequency
            var doUpdateCheck = false;
            // With no stored check time, the frequency check passes at once.
            if (LastUpdateCheck == null)
            {
                doUpdateCheck = true;
            }
            else
            {
                var timeSinceLastCheck = DateTime.UtcNow - LastUpdateCheck;
                // Lifted nullable arithmetic; with a one-day interval, a check 23 hours ago fails
                // and one 25 hours ago passes.
                doUpdateCheck = timeSinceLastCheck > MinimumIntervalBetweenChecks;
            }

            //Check for connection
            if (doUpdateCheck && DeviceNetworkInformation.IsNetworkAvailable)
            {
                // When cellular checks are off, any interface type other than Wireless80211 blocks
                // the check, not only cellular.
                if (CheckOnCellularData || NetworkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    // Battery power blocks the check only when CheckOnBatteryPower is false.
                    if (CheckOnBatteryPower || DeviceStatus.PowerSource != PowerSource.Battery)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        static void InvokeError(Exception e)
        {
            // Cleared first, so a later CheckAsync can run even when no error handler is attached.
            isQueryInProgress = false;
            currentQueryIsManualUpdateCheck = false;

            if (UpdateCheckError != null)
            {
                var message = string.Empty;
                // A null exception produces an event with an empty Message.
                if (e != null)
                {
                    message = e.Message;
                }

                Deployment.Current.Dispatcher.BeginInvoke(() =>
                    UpdateCheckError.Invoke(null, new UpdateEventArgs(new UpdateResponse { Message = message })));
            }
        }

        #endregion

        #endregion

    }
}
