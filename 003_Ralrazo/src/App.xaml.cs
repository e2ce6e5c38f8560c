namespace Ralrazo
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Reflection;
    using System.Runtime.InteropServices.WindowsRuntime;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Navigation;
    using System.Windows.Resources;
    using System.Windows.Threading;
    using CrashReporting;
    using Helpers;
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Info;
    using Microsoft.Phone.Shell;
    using Ralrazo.Common.Phone;
    using System.Globalization;
    using Localization;
    using Navigation;
    using NewCore.API;
    using NewCore.Interfaces;
    using NewCore.Logging;
    using NewCore.ViewModels;
    using Utilities;
    using Ralrazo.NewCore.Navigation;

    public partial class App : Application
    {
        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public static PhoneApplicationFrame RootFrame { get; set; }
        public static Ralrazo.NewCore.MainPageViewModel MainPageViewModel;
        public static bool IsPopupActive { get; set; }
        public static IRalrazoModel ApiModel { get; private set; }
        public static SettingsModel SettingsModel { get; private set; }
        public static AppRater AppRater { get; private set; }
        private static IUploadViewModel UploadViewModel { get; set; }
        /// <summary>
        /// Seeded only with the current millisecond, so there are just 1000 possible sequences.
        /// </summary>
        private static readonly Random Random = new Random(DateTime.Now.Millisecond);

        /// <summary>
        /// Gets the one upload view model of the app, made for the page that asks first.
        /// </summary>
        public static IUploadViewModel GetUploadViewModel(IUiOperations uiOperations)
        {
            if (UploadViewModel == null)
            {
                UploadViewModel = new UploadViewModel(uiOperations, ApiModel);
            }

            return UploadViewModel;
        }

        public static int GetRandom()
        {
            return Random.Next();
        }

        public static string Version
        {
            get
            {
                var fullVersion = Assembly.GetExecutingAssembly().FullName;
                // Takes the second comma-separated part of the assembly full name
                // ("Version=x.y.z.w") and returns the text after '='. This depends on the full
                // name keeping that order.
                var ver = fullVersion.Split(',')[1].Trim().Split('=')[1];
                return ver;
            }
        }

        public static void OnUserLogout(object sender, EventArgs e)
        {
            MainPageViewModel = null;
            UploadViewModel = null;
            BackgroundAgentHelper.OnLogOut();
        }

        public static void OnUserLogin(object sender, EventArgs e)
        {
            // Every login sets these three settings back to true, which overwrites whatever the
            // user chose in a previous session.
            SettingsModel.SaveOriginalPhotos = true;
            SettingsModel.LiveTileEnabled = true;
            SettingsModel.SoundEnabled = true;
            AutocompleteUserCacheManager.Instance.LoadAutocompleteData();
            PushNotificationHandler.Instance.Initialize();
            // Waits two seconds before the background agent login work runs. The continuation runs
            // on a thread-pool thread, not the UI thread.
            System.Threading.Tasks.Task.Delay(2000).ContinueWith(task => BackgroundAgentHelper.OnLogin());
        }

        public static string VersionDateTime
        {
            get
            {
                var version = Assembly.GetExecutingAssembly().GetName().Version;
                // Reads build and revision as timestamp fields. For example, Build 6000 and
                // Revision 21600 give 1 January 2000 plus 6000 days plus 43200 seconds, which is
                // 2016-06-05 12:00:00. The time is computed from a fixed date, not from any real
                // clock.
                var dateTime = (new DateTime(2000, 1, 1)).Add(new TimeSpan(TimeSpan.TicksPerDay * version.Build + // days since 1 January 2000
                                              TimeSpan.TicksPerSecond * 2 * version.Revision)); // seconds since midnight, (multiply by 2 to get original)
                return dateTime.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }

        public static DateTime StartTime { get; private set; }
        public static TimeSpan ExecutionLength { get; private set; }

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            StartTime = DateTime.Now;
            ExecutionLength = new TimeSpan();
            
            // Global handler for uncaught exceptions. 
            InitializeExceptionHandling();

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

            LocationHelper.GetInstance().StartWatcher();

            // Language display initialization
            InitializeLanguage();

            // Create new settings model (which is the data context). 
            // Do not do this in the Settings constructor since the constructor
            // is called every time in the designer.
            if (SettingsModel == null)
            {
                // The null checks keep existing static instances if the constructor runs more than
                // once.
                SettingsModel = new SettingsModel(new LocalStorageHelper());
            }

            if (AppRater == null)
            {
                AppRater = new AppRater(SettingsModel);

                AppRater.CheckIfNewAppVersion();
            }

            // Show graphics profiling information while debugging.
            if (Debugger.IsAttached)
            {
                // Display the current frame rate counters.
                Application.Current.Host.Settings.EnableFrameRateCounter = true;
                // Prevent the screen from turning off while under the debugger by disabling
                // the application's idle detection.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
            
            // GenerateUserAgent depends on ResolutionHelper, so it has to run after
            // InitializePhoneApplication.
            Ralrazo.NewCore.ClientIdentity.UserAgent = GenerateUserAgent();

            ApiModel = new ConcreteRalrazoModel(new LocalStorageHelper(), new ConcreteModelHelper());
            // The handlers are static and stay attached for the lifetime of ApiModel.
            ApiModel.UserLogin += OnUserLogin;
            ApiModel.UserLogout += OnUserLogout;
        }


        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private async void Application_Launching(object sender, LaunchingEventArgs e)
        {
            // Navigation must start here. Setting RootVisual happens only after the first
            // Navigated event, so the splash screen stays up until this navigation finishes.
            RootFrame.Navigate(ApiModel.IsAuthenticated ? NavigationUtility.GetNavigationUri("/views/mainpage.xaml") : NavigationUtility.GetNavigationUri("/views/welcomepage.xaml"));

            // A fresh launch always reapplies the light theme and reloads autocomplete data.
            OnStartup(true);

            // Crash files saved by HandleException in an earlier session are sent here, after
            // startup navigation. This is an async void handler, so exceptions thrown by the
            // upload are not observed by the caller.
            await CheckForCrashLogs();
        }


        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            IDictionary<string, object> state = PhoneApplicationService.Current.State;

            Logger.Info("Application resuming", "Application_Activated");

            // Navigation parameters are restored only after tombstoning. A preserved instance
            // still holds them in memory.
            if (!e.IsApplicationInstancePreserved)
            {
                // Application is being resumed from tombstoned state.
                if (state.ContainsKey("NavigationParams"))
                {
                    Logger.Info("Application resuming from tombstoning.", "Application_Activated");

                    // The "as" cast gives null when the stored value is not a list of this type,
                    // and the null is passed on as it stands.
                    var pageParams = state["NavigationParams"] as List<NavigationExtension.PageParamObject>;
                    NavigationExtension.AddAllParams(pageParams);
                }
            }

            // Restarts the session clock. Application_Deactivated adds the time since this point
            // to ExecutionLength.
            StartTime = DateTime.Now;

            // The theme is reapplied only when the process was tombstoned, because a preserved
            // instance keeps its theme settings.
            OnStartup(!e.IsApplicationInstancePreserved);

            if (AppActivated != null) AppActivated(this, e);
        }

        private static void OnStartup(bool updateTheme)
        {
            if (updateTheme)
            {
                UiHelper.SaveTheme();
                ThemeManager.OverrideOptions = ThemeManagerOverrideOptions.None;
                ThemeManager.ToLightTheme();
                AutocompleteUserCacheManager.Instance.LoadAutocompleteData();
            }
        }
        
        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            // Adds up foreground time across activations. The Closing path does not add to this
            // total.
            ExecutionLength += DateTime.Now - StartTime;

            // Ensure that required application state is persisted here.
            IDictionary<string, object> state = PhoneApplicationService.Current.State;
            // Saved so that Application_Activated can restore the parameters if the process is
            // tombstoned.
            state["NavigationParams"] = NavigationExtension.GetAllParams();

            CleanUpForExit();

            if (AppDeactivated != null) AppDeactivated(this, e);
        }

        private static void CleanUpForExit()
        {
            if (UploadViewModel != null)
            {
                UploadViewModel.SaveIncompleteUploads();
            }

            // Drops the news-feed refresh callback so that push notifications do not call into
            // pages while the app is suspended or closing.
            PushNotificationHandler.Instance.RefreshNewsFeed = null;
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            CleanUpForExit();
            // Tokens are cleared on close only when the user is not authenticated. Authenticated
            // sessions keep their tokens.
            if (!ApiModel.IsAuthenticated)
            {
                SettingsModel.ClearAllTokens();
            }
        }

        private void RootFrame_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            LogMemory();

            Logger.Info(String.Format("RootFrame_Navigating.\n  Type: {0} External: {1}\n  Uri: {2}", 
                                        e.NavigationMode, !e.IsNavigationInitiator, e.Uri));
        }

        private void LogMemory()
        {
            // A null result means the property is not available, and then nothing is logged.
            var memoryObject = DeviceExtendedProperties.GetValue("ApplicationCurrentMemoryUsage");
            if (memoryObject != null)
            {
                var memoryInBytes = Convert.ToInt64(memoryObject);
                double kb = memoryInBytes / 1024d;
                double mb = kb / 1024;
                Logger.Info(String.Format("\n*** MEMORY {0}b = {1}kb = {2}mb \n", memoryInBytes, kb, mb));
            }
        }

        // Code to execute if a navigation fails
        void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }

            Logger.Error(e.Exception.Message, "RootFrame_NavigationFailed");
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            // InitializePhoneApplication runs only once, even if it is called again.
            if (phoneApplicationInitialized)
                return;

            // Generate Device ID and save to Isolated Storage
            var storageHelper = new LocalStorageHelper();
            // The device ID is generated only when no "deviceID" value is stored yet, so it stays
            // the same across launches until local storage is cleared.
            if (null == storageHelper.GetValue("deviceID"))
            {
                var guidStr = Guid.NewGuid().ToString();

                // This is the device ID
                var modGuid = string.Format("{0}{1}{2}", guidStr.Substring(0, 9), "8663", guidStr.Substring(13));

                storageHelper.SetValue("deviceID", modGuid);
            }

            // Must run before GenerateUserAgent, which reads DeviceWidth and DeviceHeight.
            ResolutionHelper.SetResolution(Application.Current.Host.Content);

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new TransitionFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;
            
            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;
            
            // Handle reset requests for clearing the backstack
            RootFrame.Navigating += RootFrame_Navigating;

            // Check for reset navigation
            RootFrame.Navigated += CheckForResetNavigation;

            RootFrame.UriMapper = new RalrazoUriMapper();

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            RootVisual = RootFrame;
            
            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        private void CheckForResetNavigation(object sender, NavigationEventArgs e)
        {
            // If the app has received a 'reset' navigation, then we need to check
            // on the next navigation to see if the page stack should be reset
            if (e.NavigationMode == NavigationMode.Reset)
            {
                // This one-shot handler waits for the navigation that comes after a Reset and
                // removes itself when it runs.
                RootFrame.Navigated += ClearBackStackAfterReset;
            }
        }

        private void ClearBackStackAfterReset(object sender, NavigationEventArgs e)
        {
            // Unregister the event so it doesn't get called again
            RootFrame.Navigated -= ClearBackStackAfterReset;

            // Only clear the stack for 'new' (forward) and 'refresh' navigations
            if (e.NavigationMode != NavigationMode.New && e.NavigationMode != NavigationMode.Refresh)
                return;

            // For UI consistency, clear the entire page stack
            while (RootFrame.RemoveBackEntry() != null)
            {
                ; // do nothing
            }
        }

        private void InitializeLanguage()
        {
            try
            {
                // Set the font to match the display language defined by the
                // ResourceLanguage resource string for each supported language.
                //
                // Fall back to the font of the neutral language if the Display
                // language of the phone is not supported.
                //
                // If a compiler error is hit then ResourceLanguage is missing from
                // the resource file.
                RootFrame.Language = System.Windows.Markup.XmlLanguage.GetLanguage(StringLibrary.ResourceLanguage);

                // Set the FlowDirection of all elements under the root frame based
                // on the ResourceFlowDirection resource string for each
                // supported language.
                //
                // If a compiler error is hit then ResourceFlowDirection is missing from
                // the resource file.
                FlowDirection flow = (FlowDirection)Enum.Parse(typeof(FlowDirection), StringLibrary.ResourceFlowDirection);
                RootFrame.FlowDirection = flow;
            }
            catch
            {
                // If an exception is caught here it is most likely due to either
                // ResourceLangauge not being correctly set to a supported language
                // code or ResourceFlowDirection is set to a value other than LeftToRight
                // or RightToLeft.

                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                // Rethrows so that a bad language or flow-direction resource fails startup rather
                // than showing a wrongly configured UI.
                throw;
            }
        }

        private string GenerateUserAgent()
        {
            StringBuilder userAgent = new StringBuilder("Ralrazo ");
            userAgent.Append("5.0.0");
            userAgent.Append(" Windows Phone (");
            // The result looks like "Ralrazo 5.0.0 Windows Phone (8.0.10501.0; 480x800; Maker;
            // Model; en_US)". Culture hyphens become underscores.
            userAgent.Append(Environment.OSVersion.Version + "; ");

            var resolution = ResolutionHelper.DeviceWidth;
            var height = ResolutionHelper.DeviceHeight;
            userAgent.Append(resolution + "x" + height + "; ");

            var manufacturer = DeviceStatus.DeviceManufacturer;
            var device = DeviceStatus.DeviceName;

            userAgent.Append(manufacturer + "; ");
            userAgent.Append(device + "; ");
            userAgent.Append(CultureInfo.CurrentUICulture.Name.Replace('-', '_'));
            userAgent.Append(')');

            return userAgent.ToString();
        }

        #endregion

        #region Exception logging and handling

        private void InitializeExceptionHandling()
        {
            UnhandledException += OnUnhandledException;
        }

        // Code to execute on Unhandled Exceptions
        private void OnUnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // An unhandled exception has occured; break into the debugger
                System.Diagnostics.Debugger.Break();
            }

            // The exception is not marked as handled, so the runtime still ends the app after the
            // log is saved.
            HandleException(e.ExceptionObject);
        }

        private async Task CheckForCrashLogs()
        {
            List<Windows.Storage.StorageFile> crashes = await CrashSaver.GetPersistedCrashes();
            if (crashes.Count > 0)
            {
                await CrashSender.PostReportsToServer(crashes);
            }
        }

        private void HandleException(Exception exception)
        {
            Logger.Error(exception.ToString(), "HandleException");
            // Writes the crash to storage so that CheckForCrashLogs can send it on the next
            // launch.
            Tuple<Windows.Storage.StorageFile, string> storageFile = CrashSaver.SaveLog("ralrazo", exception);
        }
        #endregion

        public static event EventHandler AppActivated;
        public static event EventHandler AppDeactivated;
    }
}
