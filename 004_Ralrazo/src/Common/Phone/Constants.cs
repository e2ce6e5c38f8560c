/*
 * Holds app-wide fixed values: relationship strings, lock screen and live tile file names and
 * paths, image counts, and help and legal links.
 */
using System;

namespace Ralrazo.Common.Phone
{
    public static class Constants
    {
        public const string PhotoOfYouHelpUrl = "http://help.photoapp.example/433611883398929";

        /// <summary>
        /// Declared static readonly-free rather than const because a TimeSpan cannot be const.
        /// </summary>
        public static TimeSpan PageTitleClickDelay = TimeSpan.FromMilliseconds(1200);

        private const string AppName = "Ralrazo";

        /// <summary>
        /// Relationship values, grouped as incoming states, actions and response states.
        /// </summary>
        public const string RelationshipIncommingFollowedBy = "followed_by";
        public const string RelationshipIncommingRequestedBy = "requested_by";
        public const string RelationshipFollow = "follow";
        public const string RelationshipApprove = "approve";
        public const string RelationshipUnfollow = "unfollow";
        public const string RelationshipIgnore = "ignore";
        public const string RelationshipResponseNone = "none";
        public const string RelationshipResponseRequested = "requested";
        public const string RelationshipResponseFollows = "follows";

        /// <summary>
        /// Folder that BuildTemplate empties and then writes each new timestamped lock screen JPEG
        /// into.
        /// </summary>
        public const string LockScreenImagesFolderName = "LockscreenImageFolder";

        public const string LockScreenImageName = "lockscreen.jpg";

        public const string AgentName = "Ralrazo.LockScreenAgent";

        public const string ShellTileTitle = "Ralrazo BETA";

        public const string SmallShellTilePath = "/Assets/Tiles/FlipCycleTileSmall.png";

        public const string MediumShellTilePath = "/Assets/Tiles/FlipCycleTileMedium.png";

        /// <summary>
        /// Formatted with an id; ShellTilePrefix and ShellTileIsolatedStoragePathName must keep the
        /// same "Ralrazo_" prefix.
        /// </summary>
        public const string ShellTileFileName = "Ralrazo_{0}";

        /// <summary>
        /// Formatted with a tile file name. For example, "Ralrazo_5" becomes
        /// "/Shared/ShellContent/Ralrazo_5.jpg".
        /// </summary>
        public const string ShellTilePathName = "/Shared/ShellContent/{0}.jpg";

        public const string ShellTilePrefix = "Ralrazo_";

        public const string ShellTilePath = "/Shared/ShellContent";

        /// <summary>
        /// Builds the same path as ShellTilePathName with the isostore: scheme and the "Ralrazo_"
        /// prefix already applied to the id.
        /// </summary>
        public const string ShellTileIsolatedStoragePathName = "isostore:/Shared/ShellContent/Ralrazo_{0}.jpg";

        public const string AgentDescription = "Scheduled task to update live tile from Ralrazo app.";

        public const string DefaultLockScreenName = "DefaultLockScreen.png";

        public const int LockscreenImagePages = 1;

        /// <summary>
        /// Sets the default NumberOfImagesToFetch, which is both the number of layout slots filled
        /// and the URI count that stops paging.
        /// </summary>
        public const int LockscreenImagesPerPage = 20;

        public const int LockscreenFindRandomImageAttempts = 50;

        public const int LockscreenTotalImagesRequired = 20;

        public const int CameraCaptureSize = 480;

        public const int ShellTileTotalImagesRequired = 9;

        public const string RalrazoBlogUrl = "http://blog.photoapp.example/";

        public const string PrivacyPolicyUrl = "http://www.photoapp.example/legal/privacy/";

        public const string TermsOfServiceUrl = "http://www.photoapp.example/legal/terms/";

        public const string RalrazoUrl = "http://www.photoapp.example/";
    }
}
