/*
 * Hosts the explore feed and uses an ExploreViewModel over App.ApiModel as its DataContext. The
 * feed loads when OnLoading first runs, or on the Loaded event once initialization is done.
 * Tapping a photo navigates to the photo page with the image's FeedItem tag. RefreshFeed runs the
 * view model's refresh command, and ScrollToTop resets the scroll area.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Interfaces;

namespace Ralrazo.Controls
{
    public partial class ExploreFeedControl : RalrazoFeedControl
    {
        public ExploreFeedControl()
        {
            InitializeComponent();
        }

        private ExploreViewModel ViewModel
        {
            get { return this.DataContext as ExploreViewModel; }
            set { this.DataContext = value; }
        }


        public void Initialize(IUiOperations uiOperations)
        {
            if (IsInitialized) return; // Already initialized

            ViewModel = new ExploreViewModel(App.ApiModel);
            IsInitialized = true;
        }

        private void PhotoImageOnTap(object sender, GestureEventArgs e)
        {
            if (!(sender is Image)) return;

            var image = sender as Image;

            var selectedItem = image.Tag as FeedItem;

            // If the Tag is not a FeedItem, selectedItem is null and is passed on unchanged.
            ViewModel.UiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/photopage.xaml"), selectedItem, null);
        }

        private void ExploreFeedControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Before Initialize runs there is no view model, so Loaded does nothing. After that,
            // every Loaded event calls Initialise again.
            if (IsInitialized)
            {
                this.ViewModel.Initialise();
            }
        }

        public void RefreshFeed()
        {
            this.ViewModel.RefreshCommand.Execute(null);
        }

        public void ScrollToTop()
        {
            this.ExploreScrollArea.ScrollToVerticalOffset(0);
        }

        public void OnLoading(IUiOperations uiOperations)
        {
            // Only the first call creates and loads the view model; later calls are ignored.
            if (!IsInitialized)
            {
                this.Initialize(uiOperations);
                this.ViewModel.Initialise();
            }
        }
    }
}
