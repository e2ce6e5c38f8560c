using System;

namespace Ralrazo.NewCore.Utilities
{
    /// <summary>
    /// Cache ages, refresh interval and the names the core stores things under.
    /// </summary>
    public static class CoreConstants
    {
        /// <summary>
        /// Cached data of this age never goes stale.
        /// </summary>
        public static readonly TimeSpan InfiniteAgeThreshold = TimeSpan.MaxValue;

        /// <summary>
        /// How long a cached feed page is used.
        /// </summary>
        public static readonly TimeSpan GeneralAgeThreshold = TimeSpan.FromMinutes(5);

        /// <summary>
        /// How long cached explore data is used.
        /// </summary>
        public static readonly TimeSpan ExploreAgeThreshold = TimeSpan.FromMinutes(10);

        /// <summary>
        /// A page older than this is loaded again.
        /// </summary>
        public static readonly TimeSpan RefreshInterval = TimeSpan.FromMinutes(5);

        /// <summary>
        /// The app's Facebook id, handed to KeyUtil. No value of it is in the sources.
        /// </summary>
        public static readonly byte[] FacebookAppId = { 0 };

        public const string TaggingSettings = "TaggingSettings";
        public const string TaggingUpdate = "TaggingUpdate";
        public const string ShareMedia = "ShareMedia";
        public const string UserSearchHistory = "UserSearchHistory";
        public const string TagSearchHistory = "TagSearchHistory";
    }
}
