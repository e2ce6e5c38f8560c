/*
 * Backs the photo-tagging options page, keeping one flag exposed as two complementary properties
 * and seeded from the current user's UserTagReviewEnabled. UpdateTaggingSettings compares the flag
 * with the user info and calls the model only when they differ. On success it raises
 * TaggingSettingsChanged, refreshes the user info and navigates back; on failure it shows an error
 * message.
 */
using System;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.ViewModels;
using Ralrazo.Localization;
using Ralrazo.NewCore.Logging;
using Ralrazo.NewCore.Contracts.DTOs;

namespace Ralrazo.ViewModels
{
    /// <summary>
    /// Implements the view model for the photos of you options page.
    /// </summary>
    public class PhotosOfYouOptionsPageViewModel : ViewModelBase
	{
        public event EventHandler<TaggingSettingsChangedEventArgs> TaggingSettingsChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="PhotosOfYouOptionsPageViewModel"/> class. 
        /// </summary>
        public PhotosOfYouOptionsPageViewModel(IUiOperations uiOperations
                , IRalrazoModel apiModel)
            : base()
        {
            this.apiModel = apiModel;

            // Seeds the field so the page opens showing the user's stored review setting.
            AddTagsManually = apiModel.GetCurrentUserInfo(false).UserTagReviewEnabled;
        }

        private readonly IRalrazoModel apiModel;

        private bool addManuallyIsChecked;
        public bool AddTagsManually
        {
            get { return this.addManuallyIsChecked; }
            set
            {
                // The partner property is notified only when the stored value really changed, so
                // bound controls stay in step without redundant events.
                if (this.SetProperty(ref this.addManuallyIsChecked, value, "AddTagsManually"))
                {
                    this.OnPropertyChanged("AddTagsAutomatically");
                }
            }
        }

        /// <summary>
        /// Inverse view of the same field as AddTagsManually; setting either flips the other,
        /// and each setter raises the change notification for both properties.
        /// </summary>
        public bool AddTagsAutomatically
        {
            get { return !this.addManuallyIsChecked; }
            set
            {
                // Stores the negation; setting this to true stores false, so AddTagsManually then
                // reads false.
                if (this.SetProperty(ref this.addManuallyIsChecked, !value, "AddTagsAutomatically"))
                {
                    this.OnPropertyChanged("AddTagsManually");
                }
            }
        }

        public void UpdateTaggingSettings()
        {
            User user = apiModel.GetCurrentUserInfo(false);
            // When the setting is unchanged, no model call is made and the page just navigates
            // back.
            if (user.UserTagReviewEnabled != AddTagsManually)
            {
                ExecuteModelAction<UserResponse>(
                    response => apiModel.SetTaggingSettings(AddTagsManually, response),
                    response =>
                    {
                        Logger.Info("Successfully Updated");
                        if (this.TaggingSettingsChanged != null)
                        {
                            // Subscribers receive null event arguments, not a
                            // TaggingSettingsChangedEventArgs instance.
                            this.TaggingSettingsChanged(this, null);
                        }

                        // Passing true asks for fresh user info, so a later comparison sees the
                        // saved value.
                        apiModel.GetCurrentUserInfo(true); // update local cache

                        this.UiOperations.InvokeActionOnUiThread(() => this.UiOperations.GoBack());
                    }, (response, exception) =>
                        {
                            // Any exception, missing or invalid response, or absent UserDetails
                            // counts as a failed save.
                            if (exception != null || response == null || !response.IsValid || response.UserDetails == null)
                            {
                                this.UiOperations.ShowErrorMessage(StringLibrary.ERROR_UnableToSaveSettings);
                                if (exception != null)
                                {
                                    Logger.Error(exception.Message);
                                }
                            }

                            return true;
                        }
                    );
            }
            else
            {
                this.UiOperations.GoBack();
            }
        }
	}

    public class TaggingSettingsChangedEventArgs { }
}
