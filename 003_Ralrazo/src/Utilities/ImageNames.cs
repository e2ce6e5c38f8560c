/*
 * Gathers image resource keys as string constants so views can name icons instead of repeating
 * literals. Most keys share a prefix by area: feed-, toolbar-, nav-icon-, toast-, viewmode-,
 * profile-status- and video-indicator-. Because these are const, each value is compiled into every
 * place that uses it, so changing a string means rebuilding those callers too.
 */
namespace Ralrazo.Utilities
{
    /// <summary>
    /// Static and made only of constants, so it is never instantiated and holds no state.
    /// </summary>
    public static class ImageNames
    {
        public const string FeedComment = "feed-comment";

        public const string FeedTimestamp = "feed-timestamp";

        /// <summary>
        /// The like member's string uses the heart wording, so searching the strings for "like"
        /// will not find it.
        /// </summary>
        public const string FeedLike = "feed-heart";

        public const string ToolbarCamera ="toolbar-cameramask";

        public const string ToolbarProfile = "toolbar-profile";

        public const string ToolbarSearch = "toolbar-search";

        public const string ToolbarHome = "toolbar-home";

        /// <summary>
        /// Check points at the toolbar accept image, sharing the toolbar- prefix with the other
        /// toolbar entries.
        /// </summary>
        public const string Check = "toolbar-accept";

        public const string RalrazoLogo = "logo";

        public const string ExploreIcon = "nav-icon-explore";

        public const string FollowingIcon = "nav-icon-following";

        public const string HomeIcon = "nav-icon-home";

        public const string NewsIcon = "nav-icon-news";

        public const string CancelIcon = "toolbar-cancel";

        public const string SignInIcon = "accounts-glyph-icon";

        public const string RefreshIcon = "refresh";

        public const string ProfileIcon = "nav-icon-profile";

        public const string VideoCameraIcon = "video-indicator-default";

        public const string VideoPauseIcon = "video-indicator-pause";

        public const string VideoPlayIcon = "video-indicator-play";

        public const string FindFriends = "find-friends-glyph";

        public const string FeedMore = "feed-more";

        public const string ToastComments = "toast-comments";

        public const string ToastLikes = "toast-likes";

        public const string ToastPhotosOfYou = "toast-photosofyou";

        /// <summary>
        /// Unlike its toast- siblings, the black variant's key starts with feed-.
        /// </summary>
        public const string ToastPhotosOfYouBlack = "feed-poy";

        public const string ToastRelationships = "toast-relationships";

        /// <summary>
        /// Despite the Uri suffix, the value is a bare key with no scheme or path, like every other
        /// member here.
        /// </summary>
        public const string ProfileStatusNoContentUri = "profile-status-nocontent";

        public const string ProfileStatusPrivate = "profile-status-private";

        public const string ProfileStatusRefresh = "profile-status-refresh";

        public const string WelcomeGlyph = "welcome-glyph";

        public const string Next = "next";

        /// <summary>
        /// Viewmode keys come in Default and Active pairs for list, grid, map and poy.
        /// </summary>
        public const string ViewModeListDefault = "viewmode-list-default";

        public const string ViewModeListActive = "viewmode-list-active";

        public const string ViewModeGridDefault = "viewmode-grid-default";

        public const string ViewModeGridActive = "viewmode-grid-active";

        public const string LikeOverlay = "like-heart-pop";

        public const string PhotoMapInfo = "photo-map-info";

        public const string Edit = "edit";

        public const string ViewModeMapDefault = "viewmode-map-default";
        public const string ViewModeMapActive = "viewmode-map-active";

        public const string ViewModePoyDefault = "viewmode-poy-default";
        public const string ViewModePoyActive = "viewmode-poy-active";

        public const string FeedLocationActive = "feed-location-active";
        public const string FeedLocationDefault = "feed-location-default";
        public const string LocationPin = "location-pin";

        /// <summary>
        /// These two video indicator keys differ only in the no-center versus center wording.
        /// </summary>
        public const string VideoIndicatorNoCenter = "video-indicator-no-center-default";
        public const string VideoIndicatorCenter = "video-indicator-center-default";
        /// <summary>
        /// This key uses underscores where the other keys use hyphens.
        /// </summary>
        public const string WelcomeBackground = "nux_dayone_landing_background";
    }
}
