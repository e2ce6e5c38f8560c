namespace Ralrazo.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Controls;
    using Ralrazo.NewCore;
    using Ralrazo.Navigation;
    using ViewModels;
    using Button = System.Windows.Controls.Button;

    /// <summary>
    /// The locations page.
    /// </summary>
    public partial class LocationsPage : RalrazoPage
    {
        /// <summary>
        /// Initializes a new instance of the LocationsPage class.
        /// </summary>
        public LocationsPage() : base(false)
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Handles the page navigated event.
        /// </summary>
        /// <param name="e">The event args.</param>
        /// <param name="param">The navigation param.</param>
        protected override void OnPageNavigated(System.Windows.Navigation.NavigationEventArgs e, object param)
        {
            // The view model is created only once, so results and the query survive returning to
            // this page.
            if (this.ViewModel != null)
            {
                return;
            }

            this.ViewModel = new LocationsViewModel(this);
        }

        /// <summary>
        /// Handles an action when the user taps on a location button.
        /// </summary>
        /// <param name="sender">The button sender</param>
        /// <param name="e">The event arguments</param>
        private void Venue_OnTap(object sender, GestureEventArgs e)
        {
            var venueButton = sender as Button;
            if (venueButton == null)
            {
                return;
            }

            var location = venueButton.DataContext as Location;
            if (location == null)
            {
                return;
            }

            this.SendVenue(location);
        }

        /// <summary>
        /// Go back to the previous page and pass back the selected venue.
        /// </summary>
        /// <param name="location">The selected location</param>
        public void SendVenue(Location location)
        {
            // The selection must be handed back before going back, so the previous page can read
            // it when it is navigated to.
            NavigationExtension.Passback(location);
            this.GoBack();
        }

        /// <summary>
        /// Handles the search bar focus event.
        /// </summary>
        /// <param name="sender"> Origin of this event</param>
        /// <param name="e"> event arguments</param>
        private void SearchBar_OnFocus(object sender, RoutedEventArgs e)
        {
            var searchBar = sender as TextInputControl;
            var viewmodel = this.ViewModel as LocationsViewModel;
            // Re-runs the search on focus only when the box already holds text.
            if (searchBar != null && viewmodel != null && !string.IsNullOrEmpty(searchBar.GetText()))
            {
                viewmodel.SetSearchQuery(searchBar.GetText());
            }
        }

        /// <summary>
        /// Handles the search bar 'KeyUp' event.
        /// </summary>
        /// <param name="sender"> Origin of this event</param>
        /// <param name="e"> event arguments</param>
        private void SearchBar_OnKeyUp(object sender, KeyEventArgs e)
        {
            var searchBar = sender as TextInputControl;
            var viewmodel = this.ViewModel as LocationsViewModel;
            if (searchBar == null || viewmodel == null)
            {
                return;
            }

            // Every key release, including deletions down to empty text, updates the query.
            viewmodel.SetSearchQuery(searchBar.GetText());
        }

        /// <summary>
        /// Handles the create location event.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void CreateLocation(object sender, GestureEventArgs e)
        {
            var viewmodel = this.ViewModel as LocationsViewModel;
            if (viewmodel != null)
            {
                viewmodel.CreateLocation();
            }
        }

        /// <summary>
        /// Handles the find location click event.
        /// </summary>
        /// <param name="sender">The send of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void FindLocation(object sender, GestureEventArgs e)
        {
            var viewmodel = this.ViewModel as LocationsViewModel;
            if (viewmodel != null)
            {
                viewmodel.FindLocation();
            }
        }
    }
}
