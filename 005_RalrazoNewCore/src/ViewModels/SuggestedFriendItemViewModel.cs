/*
 * Holds the data for one suggested-friend entry: a caption, a list of thumbnail strings and the
 * user's item view model. Each value is stored through the base class's SetProperty under its own
 * property name.
 */
using System.Collections.Generic;

namespace Ralrazo.NewCore.ViewModels
{
    /// <summary>
    /// Model for suggested friend UI.
    /// </summary>
    public class SuggestedFriendItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Leaves the caption, thumbnails and user null until their setters are called.
        /// </summary>
        public SuggestedFriendItemViewModel()
        {
        }

        /// <summary>
        /// Assigns through the properties rather than the fields, so construction goes through the
        /// same SetProperty path as later changes.
        /// </summary>
        public SuggestedFriendItemViewModel(string caption, List<string> thumbnails, UserItemViewModel userItemViewModel)
        {
            Caption = caption;
            Thumbnails = thumbnails;
            User = userItemViewModel;
        }

        public UserItemViewModel User
        {
            get
            {
                return user;
            }

            set
            {
                SetProperty(ref user, value, "User");
            }
        }
        
        public List<string> Thumbnails
        {
            get
            {
                return thumbnails;
            }

            set
            {
                SetProperty(ref thumbnails, value, "Thumbnails");
            }
        }

        public string Caption
        {
            get
            {
                return caption;
            }

            set
            {
                SetProperty(ref caption, value, "Caption");
            }
        }

        private string caption;
        private List<string> thumbnails;
        private UserItemViewModel user;
    }
}
