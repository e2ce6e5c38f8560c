/*
 * Onboarding step that finds Facebook friends to follow before moving on to the contacts step.
 * Without a stored access token, the find button opens the Facebook page and sets signInToFb; when
 * the user comes back, OnPageNavigated either starts the friend search or restores the prompt,
 * depending on whether a token was saved. A navigation parameter of true starts the search
 * directly if the view model is not yet initialised. Skip continues to NuxFindContactsPage, while
 * the back key goes home, asking first when nobody has been followed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Ralrazo.Localization;
using Ralrazo.NewCore;
using Ralrazo.Utilities;
using Ralrazo.ViewModels;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;

namespace Ralrazo.Views
{
    public partial class NuxFindFriendsPage: RalrazoPage
    {
        /// <summary>
        /// Set just before leaving for the Facebook sign-in page, so the next back navigation is
        /// treated as that sign-in's result.
        /// </summary>
        private bool signInToFb;
        private bool contactsSearched;
        private int once; 

        public NuxFindFriendsPage()
            :base(true)
        {
            ViewModel = new FacebookFriendsViewModel(false);
            InitializeComponent();
        }

        protected override void OnPageNavigated(NavigationEventArgs e, object param)
        {
            // After returning from sign-in, a missing token stops the loading state and shows the
            // prompt again; a stored token starts the friend search.
            if (e.NavigationMode == NavigationMode.Back && signInToFb)
            {
                if (string.IsNullOrEmpty(App.SettingsModel.FacebookAccessToken))
                {
                    ViewModel.IsLoading = false;
                    OnError();
                }
                else
                {
                    var viewModel = ViewModel as FacebookFriendsViewModel;
                    if (viewModel != null)
                    {
                        viewModel.Initialize();
                    }
                }
            }

            var newViewModel = ViewModel as FacebookFriendsViewModel;
            var parmBool = param as bool?;
            // Only a boxed true starts the search, and IsInitalized stops a second navigation with
            // the same parameter from starting it again.
            if (newViewModel != null && parmBool != null && (bool) parmBool && !newViewModel.IsInitalized)
            {
                ContactsGrid.Opacity = 0;
                newViewModel.Initialize();   
            }

            // Cleared after every navigation, so only the first return after a sign-in attempt is
            // checked for a token.
            signInToFb = false;
        }

        protected override void CreateApplicationBarItems()
        {
            var skipButton = CreateApplicationBarIconButton(StringLibrary.AppBar_Skip, MultiResImageChooserUri.NextUri);
            skipButton.Click += SkipButtonOnClick;
            ApplicationBar.Buttons.Add(skipButton);
        }

        private void SkipButtonOnClick(object sender, EventArgs e)
        {
            var viewModelFind = ViewModel as FacebookFriendsViewModel;
            // Uses the same confirmation rule as the contacts page, but both outcomes lead to the
            // contacts step instead of home.
            if (!contactsSearched || (viewModelFind != null && App.SettingsModel.NuxFollowedFriends == false && viewModelFind.SuggestedFriends.Any()))
            {
                var msg = ShowMessageWithButtons(StringLibrary.AddContacts_SkipCheckBody, StringLibrary.AddContacts_SkipCheckTitle, MessageBoxButton.OKCancel);
                if (msg)
                {
                    NavigateTo(NavigationUtility.GetNavigationUri("/views/NuxFindContactsPage.xaml"));
                }
            }
            else
            {
                NavigateTo(NavigationUtility.GetNavigationUri("/views/NuxFindContactsPage.xaml"));
            }
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // The default back navigation is always cancelled; the user goes home instead, asked
            // first when no friend has been followed, and choosing Cancel keeps them on this page.
            e.Cancel = true;
            if (App.SettingsModel.NuxFollowedFriends == false)
            {
                var msg = ShowMessageWithButtons(StringLibrary.AddContacts_SkipCheckBody, StringLibrary.AddContacts_SkipCheckTitle, MessageBoxButton.OKCancel);
                if (msg)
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
            // Loading is shown and the prompt hidden before branching, so both stay in effect
            // while the sign-in page is open; OnPageNavigated reverses them if no token comes
            // back.
            ViewModel.IsLoading = true;
            ContactsGrid.Opacity = 0;
            if (string.IsNullOrEmpty(App.SettingsModel.FacebookAccessToken))
            {
                signInToFb = true;
                NavigateTo(NavigationUtility.GetNavigationUri("/views/facebookpage.xaml"));
            }
            else
            {
                var viewModel = ViewModel as FacebookFriendsViewModel;
                if (viewModel != null)
                {
                    viewModel.Initialize();
                }
            }
        }
        public void FoundUsers()
        {
            // The handler is never removed and runs on every layout pass; the counter starts the
            // slide only on the second pass after subscribing.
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
                    // The list moves up 185 pixels over a quarter of a second, and the prompt grid
                    // collapses as soon as the animation begins.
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
            var button = sender as Button;
            if (button == null)
            {
                return;
            }

            var command = button.Tag as DelegateCommand;
            if (command == null)
            {
                return;
            }

            // Unlike the contacts page, the flag is set only once a command has been found on the
            // tapped button.
            App.SettingsModel.NuxFollowedFriends = true;
            e.Handled = true;
            command.Execute(null);
        }

        private void FollowAll(object sender, System.Windows.Input.GestureEventArgs gestureEventArgs)
        {
            var viewModel = ViewModel as FacebookFriendsViewModel;
            if (viewModel != null)
            {
                // The flag is set only when the view model is available, and Follow All stays
                // disabled until EnableFollowAll is called.
                App.SettingsModel.NuxFollowedFriends = true;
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
            // The button is greyed out, stops taking taps and shows the no-friends text, and
            // OnError makes the prompt grid visible again.
            FindContactsButton.Foreground = new SolidColorBrush(Color.FromArgb(255, 140, 143, 145));
            FindContactsButton.IsHitTestVisible = false;
            FindContactsButton.Content = StringLibrary.NuxNoFriendsFound;
            OnError();
        }

        public void EnableFollowAll()
        {
            FollowAllButton.IsEnabled = true;
        }
    }
}
