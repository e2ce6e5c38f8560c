/*
 * Holds the bindable state of the sharing settings screen: one linked flag for each supported
 * account and the display names for Facebook, Twitter and Tumblr. Every property stores its value
 * through the base class SetProperty, so the page binds to them like the other view models here.
 * The constructor sets nothing, so each flag starts false and each name null until the page or its
 * caller assigns them.
 */
using Ralrazo.NewCore.Contracts.Requests;
using Ralrazo.Localization;
using Ralrazo.NewCore.ViewModels;

namespace Ralrazo.ViewModels
{
    public class ShareSettingsViewModel : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// The flags only record whether an account shows as linked; nothing in this class reads
        /// the stored tokens to set them.
        /// </summary>
        private bool isFacebookLinked;
        private bool isTwitterLinked;
        private bool isTumblrLinked;
        private bool isFlickrLinked;
        private bool isFoursquareLinked;
        private bool isVKontakteLinked;
        /// <summary>
        /// Only three accounts have a name field; Flickr, Foursquare and VKontakte are shown by
        /// their linked flag alone.
        /// </summary>
        private string facebookName;
        private string twitterName;
        private string tumblrName;

        #region View Proxy Properties

        public bool IsFacebookLinked
        {
            get { return isFacebookLinked; }
            set { this.SetProperty(ref this.isFacebookLinked, value); }
        }

        public bool IsTwitterLinked
        {
            get { return isTwitterLinked; }
            set { this.SetProperty(ref this.isTwitterLinked, value); }
        }

        public bool IsTumblrLinked
        {
            get { return isTumblrLinked; }
            set { this.SetProperty(ref this.isTumblrLinked, value); }
        }

        public bool IsFlickrLinked
        {
            get { return isFlickrLinked; }
            set { this.SetProperty(ref this.isFlickrLinked, value); }
        }

        public bool IsFoursquareLinked
        {
            get { return isFoursquareLinked; }
            set { this.SetProperty(ref this.isFoursquareLinked, value); }
        }

        public bool IsVKontakteLinked
        {
            get { return isVKontakteLinked; }
            set { this.SetProperty(ref this.isVKontakteLinked, value); }
        }

        public string FacebookName
        {
            get { return facebookName; }
            set { this.SetProperty(ref this.facebookName, value); }
        }        

        public string TwitterName
        {
            get { return twitterName; }
            set { this.SetProperty(ref this.twitterName, value); }
        }

        public string TumblrName
        {
            get { return tumblrName; }
            set { this.SetProperty(ref this.tumblrName, value); }
        }

        #endregion View Proxy Properties

        #endregion Properties

        #region Constructor

        /// <summary>
        /// The uiOperations argument is not stored here, and no property is given a value.
        /// </summary>
        public ShareSettingsViewModel(Ralrazo.NewCore.Interfaces.IUiOperations uiOperations)
        {
        }

        #endregion Constructor
    }
}
