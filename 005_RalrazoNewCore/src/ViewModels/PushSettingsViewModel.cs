/*
 * Holds five push-notification preferences as string codes and turns each into radio-button style
 * booleans for the view. GetCurrentSettings starts an asynchronous fetch, and
 * HandleCurrentSettingsResponse parses the returned HTML into key/value pairs and assigns each
 * known key on the UI thread. Each string setter raises change notifications for its derived
 * booleans, so a binding refreshes the whole option group when one code changes. SaveData sends a
 * single key/value change back through the model and only reports failures.
 */
namespace Ralrazo.NewCore.ViewModels
{
    using System;
    using System.Collections.Generic;
    using Contracts.DTOs;
    using Ralrazo.NewCore.Interfaces;
    using Utilities;

    public class PushSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// Each setting is stored as the code string the server returned: "1", "2" or "3" are the
        /// values the IsChecked properties recognise.
        /// </summary>
        private string likeNotify;
        private string commentNotify;
        private string contactJoined;
        private string userTagged;
        private readonly IRalrazoModel apiModel;
        private string newFollower;

        /// <summary>
        /// Assigning a code also raises PropertyChanged for all three Like booleans, because they
        /// are computed from this string and hold no state of their own.
        /// </summary>
        public string LikeNotify
        {
            get { return likeNotify; }
            set { SetProperty(ref likeNotify, value); this.OnPropertyChanged("LikeNotifyOffIsChecked");
                this.OnPropertyChanged("LikeNotifyFollowingIsChecked");
                this.OnPropertyChanged("LikeNotifyEveryoneIsChecked"); }
        }

        public string CommentNotify
        {
            get { return commentNotify; }
            set { SetProperty(ref commentNotify, value); this.OnPropertyChanged("CommentNotifyOffIsChecked");
                this.OnPropertyChanged("CommentNotifyFollowingIsChecked");
                this.OnPropertyChanged("CommentNotifyEveryoneIsChecked"); }
        }

        /// <summary>
        /// This group only exposes the "1" and "3" options, so the setter notifies just two derived
        /// properties.
        /// </summary>
        public string ContactJoined
        {
            get { return contactJoined; }
            set { SetProperty(ref contactJoined, value); this.OnPropertyChanged("ContactJoinedOffIsChecked");
                this.OnPropertyChanged("ContactJoinedAllNewIsChecked"); }
        }

        /// <summary>
        /// Like ContactJoined, this group has no "2" option, so a value of "2" leaves both of its
        /// booleans false.
        /// </summary>
        public string NewFollower
        {
            get { return newFollower; }
            set { SetProperty(ref newFollower, value); this.OnPropertyChanged("NewFollowerOffIsChecked");
                this.OnPropertyChanged("NewFollowerEveryoneIsChecked"); }
        }

        public string UserTagged
        {
            get { return userTagged; }
            set { SetProperty(ref userTagged, value); this.OnPropertyChanged("UserTaggedOffIsChecked");
                this.OnPropertyChanged("UserTaggedFollowingIsChecked");
                this.OnPropertyChanged("UserTaggedEveryoneIsChecked"); }
        }

        #region Like Notifications

        /// <summary>
        /// A null or empty code gives false for every option in the group. Otherwise an exact
        /// string match picks one: LikeNotify = "2" makes only LikeNotifyFollowingIsChecked true,
        /// and "0" or " 1" match nothing.
        /// </summary>
        public bool LikeNotifyOffIsChecked
        {
            get
            {
                bool isChecked = false;
                if (!string.IsNullOrEmpty(LikeNotify))
                {
                    isChecked = LikeNotify.Equals("1");
                }

                return isChecked; 
            }
        }

        public bool LikeNotifyFollowingIsChecked
        {
            get
            {
                bool isChecked = false;
                if (!string.IsNullOrEmpty(LikeNotify))
                {
                    isChecked = LikeNotify.Equals("2");
                }

                return isChecked;
            }
        }

        public bool LikeNotifyEveryoneIsChecked
        {
            get
            {
                bool isChecked = false;
                if (!string.IsNullOrEmpty(LikeNotify))
                {
                    isChecked = LikeNotify.Equals("3");
                }

                return isChecked;
            }
        }
        #endregion

        #region Comment Notifications

        /// <summary>
        /// These getters read the backing field rather than the property; both hold the same value,
        /// since the property getter just returns the field.
        /// </summary>
        public bool CommentNotifyOffIsChecked
        {
            get
            {
                bool isChecked = false;
                if (!string.IsNullOrEmpty(commentNotify))
                {
                    isChecked = commentNotify.Equals("1");
                }

                return isChecked;
            }
        }

        public bool CommentNotifyFollowingIsChecked
        {
            get
            {
                bool isChecked = false;
                if (!string.IsNullOrEmpty(commentNotify))
                {
                    isChecked = commentNotify.Equals("2");
                }

                return isChecked;
            }
        }

        public bool CommentNotifyEveryoneIsChecked
        {
            get
            {
                bool isChecked = false;
                if (!string.IsNullOrEmpty(commentNotify))
                {
                    isChecked = commentNotify.Equals("3");
                }

                return isChecked;
            }
        }
        #endregion

        #region Contact Joined Notifications

        public bool ContactJoinedOffIsChecked
        {
            get
            {
                bool isChecked = false;
                if (!string.IsNullOrEmpty(contactJoined))
                {
                    isChecked = contactJoined.Equals("1");
                }

                return isChecked;
            }
        }

        /// <summary>
        /// "All new" maps to code "3", the same code that the Everyone options use elsewhere.
        /// </summary>
        public bool ContactJoinedAllNewIsChecked
        {
            get
            {
                bool isChecked = false;
                if (!string.IsNullOrEmpty(contactJoined))
                {
                    isChecked = contactJoined.Equals("3");
                }

                return isChecked;
            }
        }
        #endregion

        #region New Follower Notifications

        public bool NewFollowerOffIsChecked
        {
            get
            {
                bool isChecked = false;
                if (!string.IsNullOrEmpty(newFollower))
                {
                    isChecked = newFollower.Equals("1");
                }

                return isChecked;
            }
        }

        public bool NewFollowerEveryoneIsChecked
        {
            get
            {
                bool isChecked = false;
                if (!string.IsNullOrEmpty(newFollower))
                {
                    isChecked = newFollower.Equals("3");
                }

                return isChecked;
            }
        }
        #endregion

        #region User Tagged Notifications

        public bool UserTaggedOffIsChecked
        {
            get
            {
                bool isChecked = false;
                if (!string.IsNullOrEmpty(userTagged))
                {
                    isChecked = userTagged.Equals("1");
                }

                return isChecked;
            }
        }

        public bool UserTaggedFollowingIsChecked
        {
            get
            {
                bool isChecked = false;
                if (!string.IsNullOrEmpty(userTagged))
                {
                    isChecked = userTagged.Equals("2");
                }

                return isChecked;
            }
        }

        public bool UserTaggedEveryoneIsChecked
        {
            get
            {
                bool isChecked = false;
                if (!string.IsNullOrEmpty(userTagged))
                {
                    isChecked = userTagged.Equals("3");
                }

                return isChecked;
            }
        }
        #endregion

        /// <summary>
        /// The model may be null; SaveData checks for that before using it.
        /// </summary>
        public PushSettingsViewModel(IRalrazoModel apiModel)
        {
            this.apiModel = apiModel;
        }

        /// <summary>
        /// Sends one changed setting, for example the key for likes with value "3". The local
        /// property is not updated here, so the bound string only changes when the view sets it.
        /// </summary>
        public void SaveData(string key, string value)
        {
            if (apiModel == null)
            {
                return;
            }

            // The response is ignored. Only an exception produces feedback, and only when
            // UiOperations has been attached.
            apiModel.EditPushSettings(key, value, (response, e) =>
            {
                if (e != null)
                {
                    if (UiOperations != null)
                    {
                        UiOperations.ShowMessage(DisplayErrors.GenericError);
                    }
                }
            });
        }

        /// <summary>
        /// IsLoading stays true until HandleCurrentSettingsResponse runs, which happens only when
        /// the model invokes the callback.
        /// </summary>
        public void GetCurrentSettings()
        {
            IsLoading = true;
            apiModel.GetPushSettings(HandleCurrentSettingsResponse);
        }

        /// <summary>
        /// Any exception or a null response ends loading and leaves every current setting
        /// unchanged.
        /// </summary>
        public void HandleCurrentSettingsResponse(object response, Exception e)
        {
            if (e != null || response == null)
            {
                IsLoading = false;
                return;
            }

            // The response is passed on as a string; the parser produces a dictionary keyed by
            // form field name.
            Dictionary<string, string> formValues = HtmlParser.ParsePushNotificationSettings(response as string);

            if (formValues.ContainsKey("likes"))
            {
                // The value is copied into a local before the lambda, so the UI-thread action
                // assigns the value read here. Keys that are absent leave their property at its
                // previous value.
                var likeValue = formValues["likes"];
                UiOperations.InvokeActionOnUiThread(() => LikeNotify = likeValue);
            }
            if (formValues.ContainsKey("comments"))
            {
                var commentValue = formValues["comments"];
                UiOperations.InvokeActionOnUiThread(() => CommentNotify = commentValue);
            }
            if (formValues.ContainsKey("followers"))
            {
                var followersValue = formValues["followers"];
                UiOperations.InvokeActionOnUiThread(() => NewFollower = followersValue);
            }
            if (formValues.ContainsKey("contact_joined"))
            {
                var contactJoinedValue = formValues["contact_joined"];
                UiOperations.InvokeActionOnUiThread(() => ContactJoined = contactJoinedValue);
            }
            if (formValues.ContainsKey("user_tagged"))
            {
                var userTaggedValue = formValues["user_tagged"];
                UiOperations.InvokeActionOnUiThread(() => UserTagged = userTaggedValue);
            }
            // Loading is cleared once all present keys have been queued to the UI thread.
            IsLoading = false;
        }
    }
}
