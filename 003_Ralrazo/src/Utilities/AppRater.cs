/*
 * Decides when to ask for an app rating by counting significant events in the settings model: the
 * prompt is due after four events unless the running app version was already rated or declined.
 * When CheckIfNewAppVersion sees a new version, it records it and resets the count to zero.
 */
using System;
using Ralrazo.NewCore.ViewModels;
namespace Ralrazo.Utilities
{
    public class AppRater
    {
        #region Constructors

        private const int SignificantEventThreshold = 4;

        private readonly SettingsModel settingsModel;

        public AppRater(SettingsModel settingsModel)
        {
            this.settingsModel = settingsModel;
        }

        #endregion

        public void IncrementSignificantEvents()
        {
            settingsModel.SignificantEventCount = settingsModel.SignificantEventCount + 1;
        }

        public bool RatingConditionsHaveBeenMet()
        {
            // Both parts must hold: 4 events with "1.2" last rated or declined and "1.3" running
            // gives true, while a matching version gives false at any count.
            return settingsModel.SignificantEventCount >= SignificantEventThreshold &&
                   !string.Equals(ApplicationUtilities.GetApplicationVersion(), settingsModel.LastAppVersionRatedOrDeclined);
        }

        public void RatingAcceptedOrDeclined()
        {
            settingsModel.LastAppVersionRatedOrDeclined = ApplicationUtilities.GetApplicationVersion();
        }

        public void CheckIfNewAppVersion()
        {
            var appVersionSeen = settingsModel.LastAppVersionSeen;
            if (!string.Equals(ApplicationUtilities.GetApplicationVersion(), appVersionSeen))
            {
                settingsModel.LastAppVersionSeen = ApplicationUtilities.GetApplicationVersion();
                ResetSignificantEvents();
            }
        }

        public void ResetSignificantEvents()
        {
            settingsModel.SignificantEventCount = 0;
        }
    }
}
