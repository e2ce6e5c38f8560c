/*
 * Registers and tears down the periodic background task named "Ralrazo.LockScreenAgent" and clears
 * lock screen state. OnLogin calls StartAgent, which drops any existing task with that name and
 * then adds a fresh one, because the scheduler keeps one action per name. OnLogOut removes the
 * task and resets the lock screen image when this app provides it. It then deletes the downloaded
 * lock screen files and this app's shell content files, and finally clears stored notifications.
 * Both paths overwrite the shared static periodicTask field with the result of Find.
 */
using System;
using System.IO.IsolatedStorage;
using Windows.Phone.System.UserProfile;
using Ralrazo.Common.Phone;
using static Ralrazo.App;
using Ralrazo.NewCore.Logging;
using Microsoft.Phone.Scheduler;

namespace Ralrazo.Helpers
{
    public class BackgroundAgentHelper
    {
        private static PeriodicTask periodicTask;

        internal static void OnLogOut()
        {
            // Find returns null when no action has this name, and the as cast also yields null if
            // the name belongs to a different action type.
            periodicTask = ScheduledActionService.Find("Ralrazo.LockScreenAgent") as PeriodicTask;
            if (periodicTask != null)
            {
                RemoveAgent();
            }

            // The reset is guarded so the default image is only set while this app is the current
            // lock screen provider.
            if (LockScreenManager.IsProvidedByCurrentApplication)
            {
                LockScreen.SetImageUri(new Uri("ms-appx:///DefaultLockScreen.png", UriKind.Absolute));
            }

            using (var isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Delete what we have downloaded
                if (isf.DirectoryExists("LockscreenImageFolder"))
                {
                    // GetFileNames returns bare names, so the folder prefix is added back for each
                    // delete; the folder itself is kept.
                    string[] oldFilenames = isf.GetFileNames("LockscreenImageFolder/*");

                    foreach (string name in oldFilenames)
                    {
                        isf.DeleteFile("LockscreenImageFolder/" + name);
                    }
                }

                // delete whatever is in shell content for ourselves
                if (isf.DirectoryExists("/Shared/ShellContent"))
                {
                    string[] oldFilenames = isf.GetFileNames("Shared/ShellContent/*");
                    foreach (string name in oldFilenames)
                    {
                        // Shared/ShellContent can hold other files. Only names starting with
                        // "Ralrazo_" are deleted and the rest are kept.
                        if (name.StartsWith("Ralrazo_"))
                        {
                            isf.DeleteFile("/Shared/ShellContent/" + name);
                        }
                    }
                }
            }
            
            NotificationStorageHelper.ClearNotifications();
        }

        internal static void OnLogin()
        {
            StartAgent();
        }

        /// <summary>
        /// OnLogin uses the default, so images are generated; passing false only re-registers the
        /// task.
        /// </summary>
        public static void StartAgent(bool generateImages = true)
        {
            periodicTask = ScheduledActionService.Find("Ralrazo.LockScreenAgent") as PeriodicTask;
            if (periodicTask != null)
            {
                RemoveAgent();
            }

            // Description is set before Add, which rejects a PeriodicTask without one.
            periodicTask = new PeriodicTask("Ralrazo.LockScreenAgent");
            periodicTask.Description = "Scheduled task to update live tile from Ralrazo app.";

            try
            {
                // With live tiles off, the old task has already been removed above, so the agent
                // ends up unregistered.
                if (SettingsModel.LiveTileEnabled)
                {
                    ScheduledActionService.Add(periodicTask);
                    LaunchForTest();
                }

                // Generation sits inside the try, so if Add throws, the images are not generated
                // on that call.
                if (generateImages)
                {
                    GenerateImages();
                }
            }
            catch (InvalidOperationException exception)
            {
                if (exception.Message.Contains("BNS Error: The action is disabled"))
                {
                }
                if (exception.Message.Contains("BNS Error: The maximum number of ScheduledActions of this type have already been added."))
                {
                }
            }
            catch (SchedulerServiceException)
            {

            }
        }

        /// <summary>
        /// Remove throws when no action has this name; the error is only logged, so callers carry
        /// on.
        /// </summary>
        public static void RemoveAgent()
        {
            try
            {
                ScheduledActionService.Remove("Ralrazo.LockScreenAgent");
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
        }

        private static void GenerateImages()
        {
            // The generator gets App.ApiModel, and the feed and hashtag come from the saved
            // settings.
            var lsGenerator = new LiveTilePhotoMosaicLockScreenGenerator(App.ApiModel);

            lsGenerator.GenerateLockScreen(SettingsModel.LockScreenFeed, SettingsModel.LockScreenHashtag);
        }

        static void LaunchForTest()
        {

        }
    }
}
