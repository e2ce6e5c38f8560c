using Microsoft.Phone.Scheduler;
using Ralrazo.Common.Phone;
using Ralrazo.Helpers;

namespace Ralrazo.LockScreenAgent
{
    /// <summary>
    /// The agent of the periodic task BackgroundAgentHelper registers: it fills the primary tile's
    /// cycle images from the feed and makes the lock screen from the chosen feed, then tells the
    /// phone it is done.
    /// </summary>
    public class ScheduledAgent : ScheduledTaskAgent
    {
        protected override void OnInvoke(ScheduledTask task)
        {
            new ShellTileGenerator(App.ApiModel).GenerateImages().Wait();
            new LiveTilePhotoMosaicLockScreenGenerator(App.ApiModel).GenerateLockScreen(App.SettingsModel.LockScreenFeed, App.SettingsModel.LockScreenHashtag);
            NotifyComplete();
        }
    }
}
