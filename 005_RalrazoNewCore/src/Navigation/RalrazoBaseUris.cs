/*
 * Collects the paths of the app's XAML view pages as string constants, each built by putting one
 * shared folder prefix in front of a page file name. The class holds no state and no methods, so
 * callers read the fields directly, for example to pass one to a navigation call. Every value is a
 * compile-time constant, so the joining happens when the code is built. The results can also be
 * used where C# demands a constant, such as switch case labels or attribute arguments.
 */
namespace Ralrazo.NewCore.Navigation
{
    public static class RalrazoBaseUris
    {        
        /// <summary>
        /// Shared folder prefix for every page below. The leading slash makes each path rooted
        /// rather than relative, and changing this one value moves all of them at once. It stays
        /// private, so callers only ever see the finished paths.
        /// </summary>
        private const string ViewBase = "/views/";
        /// <summary>
        /// Example: ViewBase plus the file name gives "/views/welcomepage.xaml". Public const
        /// values are copied into each referencing assembly at build time, so any edit to these
        /// strings only takes effect there once those assemblies are rebuilt.
        /// </summary>
        public const string WelcomePage = ViewBase + "welcomepage.xaml";
        public const string MainPage = ViewBase + "mainpage.xaml";
        public const string SignInPage = ViewBase + "signinpage.xaml";
        public const string RegisterPage = ViewBase + "registerpage.xaml";
        public const string ProfilePage = ViewBase + "profilepage.xaml";
        public const string LikersPage = ViewBase + "likerspage.xaml";
        public const string FollowersFollowingPage = ViewBase + "followersfollowingpage.xaml";
        public const string SettingsPage = ViewBase + "settingspage.xaml";
        public const string EditProfilePage = ViewBase + "editprofilepage.xaml";
        public const string PhotoPage = ViewBase + "photopage.xaml";
        public const string SearchPage = ViewBase + "searchpage.xaml";
        public const string TagSearchResultsPage = ViewBase + "tagsearchresultspage.xaml";
        public const string LocationSearchResultsPage = ViewBase + "locationsearchresultspage.xaml";
        public const string EditImagePage = ViewBase + "editimagepage.xaml";
        public const string SharePhotoPage = ViewBase + "sharephotopage.xaml";
        public const string UserLikedPage = ViewBase + "userlikedpage.xaml";
        public const string CommentsPage = ViewBase + "commentspage.xaml";
        public const string AboutPage = ViewBase + "aboutpage.xaml";
        public const string ScaleAndCropPage = ViewBase + "scaleandcroppage.xaml";
        /// <summary>
        /// Here the file name does not follow the field name, so this path ends in
        /// customGalleryPicker.xaml. SuggestedUsersPage below likewise points at
        /// suggestedFriendsPage.xaml.
        /// </summary>
        public const string GalleryPickerPage = ViewBase + "customGalleryPicker.xaml";
        public const string LocationsPage = ViewBase + "locationspage.xaml";
        public const string SuggestedUsersPage = ViewBase + "suggestedFriendsPage.xaml";
        /// <summary>
        /// File names switch between lowercase and mixed case from here on. The strings are used
        /// exactly as written, and nothing here changes their casing.
        /// </summary>
        public const string FindFriendsSettingsPage = ViewBase + "FindFriendsSettingsPage.xaml";
        public const string FacebookPage = ViewBase + "facebookpage.xaml";
        public const string TwitterPage = ViewBase + "twitterpage.xaml";
        public const string TumblrPage = ViewBase + "tumblrpage.xaml";
        public const string ForgotPasswordPage = ViewBase + "forgotpasswordpage.xaml";
        public const string ResetPasswordPage = ViewBase + "resetpasswordpage.xaml";
        public const string FindAccountPage = ViewBase + "findaccountpage.xaml";
        public const string ProfileResetPasswordPage = ViewBase + "profileresetpasswordpage.xaml";
        public const string FoursquarePage = ViewBase + "foursquarepage.xaml";
        public const string VKontaktePage = ViewBase + "vkontaktepage.xaml";
        public const string FindFriendsPage = ViewBase + "findfriendspage.xaml";
        public const string FindFriendsFromContactsPage = ViewBase + "findfriendsfromcontactspage.xaml";
        public const string FlickrPage = ViewBase + "flickrpage.xaml";
        public const string ValidateUserPage = ViewBase + "validateuserpage.xaml";
        public const string ReportInappropriatePage = ViewBase + "reportinappropriatepage.xaml";
        public const string ShareSettingsPage = ViewBase + "sharesettingspage.xaml";
        public const string UnlinkAccountPage = ViewBase + "unlinkaccountpage.xaml";
        public const string FacebookSettingsPage = ViewBase + "facebooksettingspage.xaml";
        public const string ShareLocationsPage = ViewBase + "sharelocationspage.xaml";
        public const string FacebookFriendsPage = ViewBase + "facebookfriendspage.xaml";
        public const string RageShakePage = ViewBase + "rageshakepage.xaml";
        public const string PushSettingsPage = ViewBase + "pushsettingspage.xaml";
        public const string FindFriendsFromContactsRegPage = ViewBase + "FindFriendsFromContactsRegPage.xaml";
        public const string FindFriendsFromFacebookPage = ViewBase + "FindFriendsFromFacebookPage.xaml";
        /// <summary>
        /// Even without the spaces around the plus sign, this still yields
        /// "/views/LibrariesPage.xaml".
        /// </summary>
        public const string LibrariesPage = ViewBase+ "LibrariesPage.xaml";
        public const string ChangeProfilePicturePage = ViewBase + "ChangeProfilePicturePage.xaml";
        public const string PhotosOfYouPage = ViewBase + "PhotosOfYouPage.xaml";
        public const string PhotosOfYouOptionsPage = ViewBase + "PhotosOfYouOptionsPage.xaml";
        public const string PhotosMapPage = ViewBase + "PhotosMapPage.xaml";
        public const string PhotoMapListPage = ViewBase + "PhotoMapListPage.xaml";
        public const string TagPeoplePage = ViewBase + "TagPeoplePage.xaml";
        public const string ImageStraighteningPage = ViewBase + "ImageStraighteningPage.xaml";
        public const string SingleLocationMapPage = ViewBase + "SingleLocationMapPage.xaml";
        public const string ShareMediaPage = ViewBase + "ShareMediaPage.xaml";
        public const string DirectShareInboxPage = ViewBase + "DirectShareInboxPage.xaml";
        public const string DirectShareMediaPage = ViewBase + "DirectShareMediaPage.xaml";
        public const string DirectShareRequestsPage = ViewBase + "DirectShareRequestsPage.xaml";
        public const string LockScreenSettingsPage = ViewBase + "LockScreenSettingsPage.xaml";
        public const string OptionalRegisterPage = ViewBase + "OptionalRegisterPage.xaml";
        public const string NuxFindFriendsPage = ViewBase + "NuxFindFriendsPage.xaml";
        /// <summary>
        /// A new page follows the same ViewBase-plus-file-name pattern, and each field name must
        /// stay unique within the class.
        /// </summary>
        public const string NuxFindContactsPage = ViewBase + "NuxFindContactsPage.xaml";
    }
}
