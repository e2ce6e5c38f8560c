/*
 * Tracks which of four navigation items is selected and keeps it in step both ways: a checked
 * button records the item and notifies the handler, while a pivot change records the item and
 * checks the matching button. The shared currentItem field stops repeat updates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace Ralrazo.Controls {
    public partial class RalrazoNavigationBar : UserControl {
        /// <summary>
        /// This is a public field, not an event. While it is null, button checks are ignored, and
        /// currentItem is not updated either.
        /// </summary>
        public EventHandler<NavigationClickedEventArgs> NavigationBarButtonClickHandler;

        /// <summary>
        /// Holds the enum's default value until a button is checked with a handler attached or the
        /// pivot reports a selection.
        /// </summary>
        private NavigationBarItem currentItem;

        public RalrazoNavigationBar() {
            InitializeComponent();
        }

        private void HomeButton_Checked(object sender, RoutedEventArgs e) {
            SetNavigationItemIndexForSender(sender, NavigationBarItem.Home);
        }

        private void NewsButton_Checked(object sender, RoutedEventArgs e) {
            SetNavigationItemIndexForSender(sender, NavigationBarItem.News);
        }

        private void ExploreButton_Checked(object sender, RoutedEventArgs e) {
            SetNavigationItemIndexForSender(sender, NavigationBarItem.Explore);
        }

        private void ProfileButton_Checked(object sender, RoutedEventArgs e) {
            SetNavigationItemIndexForSender(sender, NavigationBarItem.Profile);
        }

        /// <summary>
        /// The handler is called on every check, even when the item is already current. Only the
        /// recorded item is guarded.
        /// </summary>
        private void SetNavigationItemIndexForSender(object sender, NavigationBarItem navigationBarItem) {
            if(NavigationBarButtonClickHandler == null)
                return;

            if(navigationBarItem != currentItem)
                HandleNavigationChanged(navigationBarItem);

            NavigationBarButtonClickHandler(sender, new NavigationClickedEventArgs(navigationBarItem));
        }

        public void HandleNavigationChanged(NavigationBarItem selectedItem) {
            currentItem = selectedItem;
        }

        public void PivotSelectionChanged(NavigationBarItem feedType) {
            if(currentItem == feedType)
                return;

            // This is set before the button is checked, so the Checked event that follows finds
            // the item already current and only forwards it to the handler.
            currentItem = feedType;

            switch(feedType) {
                case NavigationBarItem.Home:
                    HomeButton.IsChecked = true;
                    break;
                case NavigationBarItem.Explore:
                    ExploreButton.IsChecked = true;
                    break;
                case NavigationBarItem.News:
                    NewsButton.IsChecked = true;
                    break;
                case NavigationBarItem.Profile:
                    ProfileButton.IsChecked = true;
                    break;
            }
        }

    }
}
