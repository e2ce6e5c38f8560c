/*
 * Shows the user's push notification choices and saves each one as soon as it changes. On arrival
 * the page makes sure it holds a PushSettingsViewModel and asks it to load the current settings.
 * Each group of radio buttons has its own Checked handler, which copies the checked button's Tag
 * string into the matching view-model property and calls SaveData with a fixed key. Because saving
 * happens per change, the done button only navigates back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

using Ralrazo.NewCore.ViewModels;
using Ralrazo.Localization;
using Ralrazo.Controls;
using Ralrazo.Navigation;

namespace Ralrazo.Views
{
    public partial class PushSettingsPage : RalrazoPage
    {
        public PushSettingsPage()
            : base(true)
        {
            InitializeComponent();
        }

        protected override void OnPageNavigated(System.Windows.Navigation.NavigationEventArgs e, object param)
        {
            // The view model is created only when the page does not already hold one, so it is
            // reused on return. The current settings are still reloaded on every arrival.
            if (ViewModel as PushSettingsViewModel == null)
            {
                ViewModel = new PushSettingsViewModel(App.ApiModel);
            }

            var pushViewModel = ViewModel as PushSettingsViewModel;
            pushViewModel.GetCurrentSettings();
        }

        protected override void CreateApplicationBarItems()
        {
            var doneButton = CreateApplicationBarIconButton(StringLibrary.AppBar_Done, Utilities.MultiResImageChooserUri.CheckUri);
            doneButton.Click += SaveButtonOnClick;

            ApplicationBar.Buttons.Add(doneButton);
        }

        private void SaveButtonOnClick(object sender, EventArgs e)
        {
            // No save step is needed here because every radio change has already called SaveData.
            GoBack();
        }

        private void LikeNotify_Checked(object sender, RoutedEventArgs e)
        {
            var viewModel = ViewModel as PushSettingsViewModel;

            // Ignores senders that are not radio buttons, and calls made before a view model
            // exists.
            if (!(sender is RadioButton) || viewModel == null)
                return;

            var radioBtn = (RadioButton)sender;
            // The button's Tag holds the value to store, so a group's choices differ only by Tag;
            // it is sent under the key "likes".
            viewModel.LikeNotify = radioBtn.Tag.ToString();
            viewModel.SaveData("likes", viewModel.LikeNotify);
        }

        private void CommentNotify_Checked(object sender, RoutedEventArgs e)
        {
            var viewModel = ViewModel as PushSettingsViewModel;

            if (!(sender is RadioButton) || viewModel == null)
                return;

            var radioBtn = (RadioButton)sender;
            viewModel.CommentNotify = radioBtn.Tag.ToString();
            // Same pattern as the likes group, saved under the key "comments".
            viewModel.SaveData("comments", viewModel.CommentNotify);
        }

        private void ContactJoined_Checked(object sender, RoutedEventArgs e)
        {
            var viewModel = ViewModel as PushSettingsViewModel;

            if (!(sender is RadioButton) || viewModel == null)
                return;

            var radioBtn = (RadioButton)sender;
            viewModel.ContactJoined = radioBtn.Tag.ToString();
            // Same pattern, saved under the key "contact_joined".
            viewModel.SaveData("contact_joined", viewModel.ContactJoined);
        }

        private void NewFollower_Checked(object sender, RoutedEventArgs e)
        {
            var viewModel = ViewModel as PushSettingsViewModel;

            if (!(sender is RadioButton) || viewModel == null)
                return;

            var radioBtn = (RadioButton)sender;
            viewModel.NewFollower = radioBtn.Tag.ToString();
            // Same pattern, saved under the key "followers".
            viewModel.SaveData("followers", viewModel.NewFollower);
        }

        private void UserTagged_Checked(object sender, RoutedEventArgs e)
        {
            var viewModel = ViewModel as PushSettingsViewModel;

            if (!(sender is RadioButton) || viewModel == null)
                return;

            var radioBtn = (RadioButton)sender;
            viewModel.UserTagged = radioBtn.Tag.ToString();
            // Same pattern, saved under the key "user_tagged".
            viewModel.SaveData("user_tagged", viewModel.UserTagged);
        }

    }
}
