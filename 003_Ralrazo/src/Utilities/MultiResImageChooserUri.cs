/*
 * Maps fixed image names to relative asset URIs chosen by the current screen resolution. Each
 * property passes its name to GetImageUri, which reads ResolutionHelper.CurrentResolution on every
 * call and builds a new Uri. Results therefore follow the resolution in effect at the time of
 * access. A resolution with no case in the switch makes every property throw.
 */
using System;
using Ralrazo.Common.Phone;

namespace Ralrazo.Utilities
{
    public class MultiResImageChooserUri
    {
        /// <summary>
        /// Slot 0 is the resolution folder and is used twice; slot 1 is the image name. HD with
        /// "logo" yields /Assets/720p/logo-720p.png.
        /// </summary>
        private const string AssetStringFormat = "/Assets/{0}/{1}-{0}.png";

        /// <summary>
        /// These folder names fill slot 0 of AssetStringFormat, so each must match both an assets
        /// folder and the file-name suffix.
        /// </summary>
        private const string AssetDirectory720P = "720p";
        private const string AssetDirectory1080P = "1080p";
        private const string AssetDirectoryWvga = "WVGA";
        private const string AssetDirectoryWxga = "WXGA";

        /// <summary>
        /// Getters hold no cached value; reading the same property twice gives two equal but
        /// separate Uri objects.
        /// </summary>
        public static Uri WelcomeBackgroundUri
        {
            get { return GetImageUri("nux_dayone_landing_background"); }
        }

        public static Uri FeedLocationActiveUri
        {
            get { return GetImageUri("feed-location-active"); }
        }

        public static Uri FeedLocationDefaultUri
        {
            get { return GetImageUri("feed-location-default"); }
        }

        public static Uri ViewModePoyDefaultUri
        {
            get { return GetImageUri("viewmode-poy-default"); }
        }

        public static Uri ViewModePoyActiveUri
        {
            get { return GetImageUri("viewmode-poy-active"); }
        }

        public static Uri ViewModeListDefaultUri
        {
            get { return GetImageUri("viewmode-list-default"); }
        }

        public static Uri ViewModeMapDefaultUri
        {
            get { return GetImageUri("viewmode-map-default"); }

        }

        public static Uri ViewModeMapActiveUri
        {
            get { return GetImageUri("viewmode-map-active"); }
        }

        public static Uri ViewModeListActiveUri
        {
            get { return GetImageUri("viewmode-list-active"); }
        }

        public static Uri ViewModeGridDefaultUri
        {
            get { return GetImageUri("viewmode-grid-default"); }
        }

        public static Uri ViewModeGridActiveUri
        {
            get { return GetImageUri("viewmode-grid-active"); }
        }

        /// <summary>
        /// Each named image must exist in every resolution folder with the matching suffix, or the
        /// Uri points at a missing file.
        /// </summary>
        public static Uri LikeOverlayUri
        {
            get { return GetImageUri("like-heart-pop"); }
        }

        public static Uri FindFriendsUri
        {
            get { return GetImageUri("find-friends-glyph"); }
        }

        public static Uri NextUri
        {
            get { return GetImageUri("next"); }
        }

        public static Uri RalrazoLogoUri
        {
            get { return GetImageUri("logo"); }
        }

        public static Uri VideoCameraUri
        {
            get { return GetImageUri("video-indicator-default"); }
        }

        public static Uri VideoPauseUri
        {
            get { return GetImageUri("video-indicator-pause"); }
        }

        public static Uri VideoPlayUri
        {
            get { return GetImageUri("video-indicator-play"); }
        }

        /// <summary>
        /// Navigation icons share the nav-icon- prefix, so a new icon needs files under that prefix
        /// in each resolution folder.
        /// </summary>
        public static Uri ExploreIconUri
        {
            get { return GetImageUri("nav-icon-explore"); }
        }

        public static Uri FollowingIconUri
        {
            get { return GetImageUri("nav-icon-following"); }
        }

        public static Uri HomeIconUri
        {
            get { return GetImageUri("nav-icon-home"); }
        }

        public static Uri NewsIconUri
        {
            get { return GetImageUri("nav-icon-news"); }
        }

        public static Uri FeedCommentUri
        {
            get { return GetImageUri("feed-comment"); }
        }

        /// <summary>
        /// Asset names need not echo the property name: ToolbarCameraUri loads toolbar-cameramask
        /// and CheckUri loads toolbar-accept.
        /// </summary>
        public static Uri ToolbarCameraUri
        {
            get { return GetImageUri("toolbar-cameramask"); }
        }

        public static Uri ToolbarProfileUri
        {
            get { return GetImageUri("toolbar-profile"); }
        }

        public static Uri ToolbarSearchUri
        {
            get { return GetImageUri("toolbar-search"); }
        }

        public static Uri ToolbarHomeUri
        {
            get { return GetImageUri("toolbar-home"); }
        }

        public static Uri CheckUri
        {
            get { return GetImageUri("toolbar-accept"); }
        }

        public static Uri CancelIconUri
        {
            get { return GetImageUri("toolbar-cancel"); }
        }

        /// <summary>
        /// Unlike its neighbours, this property is per instance, so it can only be read through a
        /// MultiResImageChooserUri object; it still resolves through the static GetImageUri.
        /// </summary>
        public Uri SignInIconUri
        {
            get { return GetImageUri("accounts-glyph-icon"); }
        }

        public static Uri FeedTimestampUri
        {
            get { return GetImageUri("feed-timestamp"); }
        }

        public static Uri FeedLikeUri
        {
            get { return GetImageUri("feed-heart"); }
        }

        public static Uri RefreshUri
        {
            get { return GetImageUri("refresh"); }
        }

        public static Uri ProfileUri
        {
            get { return GetImageUri("nav-icon-profile"); }
        }

        public static Uri FeedMoreUri
        {
            get { return GetImageUri("feed-more"); }
        }

        /// <summary>
        /// The toast images use the same lookup; in C#, "static public" means the same as "public
        /// static".
        /// </summary>
        static public Uri ToastLikesUri
        {
            get { return GetImageUri("toast-likes"); }
        }

        static public Uri ToastCommentsUri
        {
            get { return GetImageUri("toast-comments"); }
        }

        static public Uri ToastPhotosOfYouUri
        {
            get { return GetImageUri("toast-photosofyou"); }
        }

        static public Uri ToastRelationshipsUri
        {
            get { return GetImageUri("toast-relationships"); }
        }

        /// <summary>
        /// Backed by the feed-poy asset rather than a toast-prefixed name.
        /// </summary>
        static public Uri ToastRelationshipsBlackUri
        {
            get { return GetImageUri("feed-poy"); }
        }

        static public Uri ProfileStatusNoContentUri
        {
            get { return GetImageUri("profile-status-nocontent"); }
        }

        static public Uri ProfileStatusPrivate
        {
            get { return GetImageUri("profile-status-private"); }
        }

        static public Uri ProfileStatusRefresh
        {
            get { return GetImageUri("profile-status-refresh"); }
        }

        static public Uri WelcomeGlyph
        {
            get { return GetImageUri("welcome-glyph"); }
        }

        static public Uri PhotoMapInfo
        {
            get { return GetImageUri("photo-map-info"); }
        }

        static public Uri EditUri
        {
            get { return GetImageUri("edit"); }
        }

        static public Uri LocationPinUri
        {
            get { return GetImageUri("location-pin"); }
        }

        /// <summary>
        /// The no-center and center variants are separate files, and both follow the same folder
        /// and suffix pattern.
        /// </summary>
        static public Uri VideoIndicatorNoCenterUri
        {
            get { return GetImageUri("video-indicator-no-center-default"); }
        }

        static public Uri VideoIndicatorCenterUri
        {
            get { return GetImageUri("video-indicator-center-default"); }
        }

        /// <summary>
        /// Returns ResolutionHelper.ScaledScreenHeight unchanged on each read.
        /// </summary>
        public static int ScaledScreenHeight
        {
            get { return ResolutionHelper.ScaledScreenHeight; }
        }

        /// <summary>
        /// Builds the asset path for imageName, inserting the name as given with no check that the
        /// file exists.
        /// </summary>
        private static Uri GetImageUri(string imageName)
        {
            // HD maps to the 720p folder, WXGA to WXGA and WVGA to WVGA.
            switch (ResolutionHelper.CurrentResolution)
            {
                case Resolutions.HD:
                    // UriKind.Relative is required because the path has no scheme; building it as
                    // absolute would throw.
                    return new Uri(string.Format(AssetStringFormat, AssetDirectory720P, imageName), UriKind.Relative);
                case Resolutions.WXGA:
                    return new Uri(string.Format(AssetStringFormat, AssetDirectoryWxga, imageName), UriKind.Relative);
                case Resolutions.WVGA:
                    return new Uri(string.Format(AssetStringFormat, AssetDirectoryWvga, imageName), UriKind.Relative);
                default:
                    // Any other resolution value reaches here, so the calling property getter
                    // throws instead of returning a path.
                    throw new InvalidOperationException("Unknown resolution type");
            }
        }
    }
}
