/*
 * Onboarding step that looks for people to follow among the phone's contacts. The view model is
 * built in the constructor; the find button starts its search and hides the prompt grid, and the
 * public methods FoundUsers, OnError, OnNoContacts and EnableFollowAll adjust the page as results
 * arrive. The Skip button goes home, asking first when contacts were never searched or suggested
 * friends remain unfollowed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Linq;
using Microsoft.Phone.Controls;
using Ralrazo.Controls;
using Ralrazo.Localization;
using Ralrazo.NewCore;
using Ralrazo.Utilities;
using Ralrazo.ViewModels;
using Microsoft.Phone.Shell;

namespace Ralrazo.Views
{
    public partial class NuxFindContactsPage : RalrazoPage
    {
        /// <summary>
        /// Set when a search is started or no contacts are found; it decides whether Skip asks for
        /// confirmation.
        /// </summary>
        private bool contactsSearched;
        /// <summary>
        /// Counts layout passes seen by the handler added in FoundUsers; the slide animation runs
        /// only when it equals 1.
        /// </summary>
        private int once; 

        public NuxFindContactsPage()
            :base(true)
        {
            ViewModel = new FindFriendsFromContactsViewModel(false);
            InitializeComponent();
        }

        /// <summary>
        /// Nothing is done on navigation because the view model is created in the constructor.
        /// </summary>
        protected override void OnPageNavigated(NavigationEventArgs e, object param)
        {

        }

        protected override void CreateApplicationBarItems()
        {
            var skipButton = CreateApplicationBarIconButton(StringLibrary.AppBar_Skip, MultiResImageChooserUri.NextUri);
            skipButton.Click += SkipButtonOnClick;
            ApplicationBar.Buttons.Add(skipButton);
        }

        private void SkipButtonOnClick(object sender, EventArgs e)
        {
            var viewModelFind = ViewModel as FindFriendsFromContactsViewModel;
            // Confirmation is shown when contacts were never searched, or when none have been
            // followed and at least one suggestion exists; for example, searched with no follows
            // and two suggestions asks first, while searched after following goes home at once.
            if (!contactsSearched || (viewModelFind != null && App.SettingsModel.NuxFollowedFriends == false && viewModelFind.SuggestedFriends.Any()))
            {
                // OK goes home; Cancel leaves the user on this page.
                var showMessage = ShowMessageWithButtons(StringLibrary.AddContacts_SkipCheckBody, StringLibrary.AddContacts_SkipCheckTitle, MessageBoxButton.OKCancel);
                if (showMessage)
                {
                    GoToHome(false);
                }
            }
            else
            {
                GoToHome(false);
            }
        }

        private void FindContactsButton_OnClick(object sender, RoutedEventArgs e)
        {
            contactsSearched = true;
            var viewModel = ViewModel as FindFriendsFromContactsViewModel;

            if (viewModel != null)
            {
                viewModel.Initialize();
                // Opacity 0 hides the prompt while keeping its layout space; OnError sets it back
                // to 1.
                ContactsGrid.Opacity = 0;
            }
        }

        public void FoundUsers()
        {
            // The handler is never removed, so it runs on every layout pass; the counter makes the
            // animation start only on the second pass after subscribing, and each further call
            // adds another handler sharing the same counter.
            ListSelector.LayoutUpdated += (sender, args) =>
            {
                if (once == 1)
                {
                    Storyboard visibiltyAnimation = new Storyboard();
                    CompositeTransform transform = new CompositeTransform { TranslateY = 0 };
                    ListSelector.RenderTransform = transform;
                    DoubleAnimationUsingKeyFrames petKeyFrames = new DoubleAnimationUsingKeyFrames()
                    {
                        Duration = TimeSpan.FromSeconds(.25)
                    };

                    petKeyFrames.KeyFrames.Add(new EasingDoubleKeyFrame
                    {
                        Value = 0,
                        KeyTime = TimeSpan.FromSeconds(0)
                    });
                    // The list slides up 185 pixels over a quarter of a second, and the prompt
                    // grid is collapsed right after the animation starts rather than when it ends.
                    petKeyFrames.KeyFrames.Add(new EasingDoubleKeyFrame
                    {
                        Value = -185,
                        KeyTime = TimeSpan.FromSeconds(.25)
                    });
                    Storyboard.SetTarget(visibiltyAnimation, ListSelector);
                    Storyboard.SetTargetProperty(petKeyFrames, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateY)"));

                    visibiltyAnimation.Children.Add(petKeyFrames);
                    visibiltyAnimation.Begin();
                    ContactsGrid.Visibility = Visibility.Collapsed;
                }
                
                once++;
            };
        }

        private void FollowButtonTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // The flag is set before the sender is checked, so a tap that finds no command still
            // counts as having followed.
            App.SettingsModel.NuxFollowedFriends = true;

            var button = sender as Button;
            if (button == null)
            {
                return;
            }

            // Each follow button carries its item's command in Tag; marking the event handled
            // keeps the tap from reaching the list item underneath.
            var command = button.Tag as DelegateCommand;
            if (command == null)
            {
                return;
            }

            e.Handled = true;
            command.Execute(null);
        }

        private void FollowAll(object sender, System.Windows.Input.GestureEventArgs gestureEventArgs)
        {
            App.SettingsModel.NuxFollowedFriends = true;

            var viewModel = ViewModel as FindFriendsFromContactsViewModel;
            if (viewModel != null)
            {
                // Stays disabled until EnableFollowAll is called.
                FollowAllButton.IsEnabled = false;
                viewModel.FollowAll();
            }
        }

        public void OnError()
        {
            ContactsGrid.Opacity = 1;
        }

        public void OnNoContacts()
        {
            contactsSearched = true;
            // The button is greyed out, stops taking taps and shows the no-contacts text, and the
            // prompt grid becomes visible again through OnError.
            FindContactsButton.Foreground = new SolidColorBrush(Color.FromArgb(255, 140, 143, 145));
            FindContactsButton.IsHitTestVisible = false;
            FindContactsButton.Content = StringLibrary.NuxNoContactsFound;
            OnError();
        }

        public void EnableFollowAll()
        {
            FollowAllButton.IsEnabled = true;
        }
    }
}
