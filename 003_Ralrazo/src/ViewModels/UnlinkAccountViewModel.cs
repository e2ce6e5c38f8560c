/*
 * Stores the name of the account to unlink, given at construction, and on request clears that
 * account's saved credentials in App.SettingsModel by setting them to empty strings. The name is
 * matched with case-sensitive string cases, and any name that matches no case changes nothing.
 */
using Ralrazo.NewCore.ViewModels;
using Microsoft.Phone.Shell;
using System;

namespace Ralrazo.ViewModels
{
    public class UnlinkAccountViewModel : ViewModelBase
    {
        #region Properties
        private string account;

        #region View Proxy Properties

        public string AccountType
        {
            get { return this.account; }
            set { this.SetProperty(ref this.account, value); }
        }
        #endregion View Proxy Properties
        #endregion Properties

        #region Constructor

        public UnlinkAccountViewModel(Ralrazo.NewCore.Interfaces.IUiOperations uiOperations, string accountType)
        {
            // Set once here, since UnlinkAccount reads it to choose which credentials to clear.
            this.AccountType = accountType;
        }

        #endregion Constructor

        #region ICommand Implementations

        public void UnlinkAccount()
        {
            // Matching is exact, so "twitter" or "Foursquare" falls through to the default and
            // clears nothing; only the Foursquare case is lowercase.
            switch (AccountType)
            {
                case "Twitter":
                    App.SettingsModel.TwitterAccessToken = String.Empty;
                    App.SettingsModel.TwitterTokenSecret = String.Empty;
                    App.SettingsModel.TwitterUserName = String.Empty;
                    break;
                case "Tumblr":
                    App.SettingsModel.TumblrAccessToken = String.Empty;
                    App.SettingsModel.TumblrTokenSecret = String.Empty;
                    App.SettingsModel.TumblrUserName = String.Empty;
                    break;
                case "Flickr":
                    // Flickr keeps a token and a token secret but no user name, so only these two
                    // are cleared.
                    App.SettingsModel.FlickrAccessToken = String.Empty;
                    App.SettingsModel.FlickrAccessTokenSecret = String.Empty;
                    break;
                case "foursquare":
                    App.SettingsModel.FoursquareAccessToken = String.Empty;
                    break;
                case "VKontakte":
                    App.SettingsModel.VKontakteAccessToken = String.Empty;
                    break;
                default:
                    break;
            }
        }
        #endregion ICommand Implementations
    }
}
