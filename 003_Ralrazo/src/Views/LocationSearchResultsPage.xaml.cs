/*
 * Shows the photos posted at one location, with a map pinned at that spot above a feed that can
 * switch between grid and list layouts. On the first navigation that carries a NewCore.Location,
 * it sets the title, creates a FeedItemDisplayManager bound to PhotoGrid, and builds a
 * LocationSearchResultsViewModel keyed by that location. Later navigations reuse that view model
 * and only refresh its comments and deleted photos. Switching layout counts one running operation
 * on the view model until PhotoGrid next changes size. Item realization, layout, scrolling and
 * media events are passed to the display manager once it exists.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Globalization;
using Microsoft.Phone;
using Microsoft.Phone.Maps.Controls;
using Microsoft.Phone.Maps.Toolkit;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using System.Diagnostics.Contracts;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.Media;
using Ralrazo.Common;
using Ralrazo.Controls;
using Ralrazo.Localization;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.Utilities;
using Ralrazo.ViewModels;

namespace Ralrazo.Views
{
    [TemplatePart(Name = "MapControl", Type = typeof(Map))]
    public partial class LocationSearchResultsPage : RalrazoPage
    {
        /// <summary>
        /// Starts true, so choosing the grid before the list has ever been chosen does nothing;
        /// only a list selection changes the layout first.
        /// </summary>
        private bool isGridViewShowing = true;
        /// <summary>
        /// Created only once a Location parameter arrives; until then the event handlers that check
        /// it for null do nothing.
        /// </summary>
        private FeedItemDisplayManager feedItemDisplayManager;

        public LocationSearchResultsPage() : base(true)
        {
            InitializeComponent();
        }

        protected override void OnPageNavigated(NavigationEventArgs e, object param)
        {
            // A view model left from an earlier navigation is kept, so returning to the page keeps
            // its loaded feed and only syncs comments and drops deleted photos.
            if (ViewModel != null)
            {
                var locationSearchResultsViewModel = (LocationSearchResultsViewModel)ViewModel;
                locationSearchResultsViewModel.UpdateComments();
                locationSearchResultsViewModel.RemoveDeletedPhotos();
                return;
            }
            // Without a Location parameter the page gets no title, no display manager and no view
            // model.
            var locationItemResult = param as NewCore.Location;
            if (locationItemResult == null)
            {
                return;
            }
            PageTitleTextBlock.Title = locationItemResult.Name;
            if (feedItemDisplayManager == null)
            {
                feedItemDisplayManager = new FeedItemDisplayManager(PhotoGrid);
            }

            // The key is formatted with the invariant culture so the string does not change with
            // the device's regional settings.
            ViewModel = new LocationSearchResultsViewModel(this, App.ApiModel, locationItemResult.Key.ToString(CultureInfo.InvariantCulture));
            (ViewModel as LocationSearchResultsViewModel).Initialise(locationItemResult);
            // When the view model reports no location, the map keeps its default centre and gets
            // no pin.
            if (!((LocationSearchResultsViewModel)ViewModel).HasLocation)
            {
                return;
            }
            MapControl.Center = new GeoCoordinate(locationItemResult.Latitude, locationItemResult.Longitude);

            var layer = new MapLayer();
            MapControl.Layers.Add(layer);

            var pushpin = new Pushpin
            {
                Style = Application.Current.Resources["RedPushPin"] as Style
            };

            // PositionOrigin (0.5, 1) anchors the bottom centre of the pushpin at the coordinate,
            // so the pin's tip sits on the location rather than its middle.
            var mapOverlay = new MapOverlay
            {
                Content = pushpin,
                GeoCoordinate = MapControl.Center,
                PositionOrigin = new Point(0.5, 1)
            };

            layer.Add(mapOverlay);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Media elements held by realized feed items are cleared through the display manager
            // whenever the page is left.
            RemoveAllMediaElements();
        }

        /// <summary>
        /// Both layout switches follow the same pattern: flip the flag, count a running operation,
        /// wait for PhotoGrid's next SizeChanged, and apply the new templates later through the
        /// dispatcher. The one-pixel bottom margin changes the control's size so that SizeChanged
        /// is raised, and HideProgressBar sets it back to zero.
        /// </summary>
        private void SetupGridView()
        {
            if (isGridViewShowing)
            {
                return;
            }

            isGridViewShowing = true;

            // Each increment here is matched by the single decrement in HideProgressBar, which
            // unsubscribes itself, so the count stays balanced only if PhotoGrid's size actually
            // changes.
            ViewModel.IncrementRunningOperationCount();
            PhotoGrid.SizeChanged += HideProgressBar;

            Dispatcher.BeginInvoke(() =>
            {
                PhotoGrid.LayoutMode = LongListSelectorLayoutMode.Grid;
                PhotoGrid.GridCellSize = new Size(160, 160);
                PhotoGrid.ItemTemplate = Application.Current.Resources["FeedItemGridTemplateOuterBox"] as DataTemplate;
                PhotoGrid.IsGroupingEnabled = false;
                PhotoGrid.GroupHeaderTemplate = null;
                PhotoGrid.Margin = new Thickness(0,0,0,1);
            });
        }

        /// <summary>
        /// Switches to a grouped list that uses the header and item templates, with no fixed cell
        /// size.
        /// </summary>
        private void SetupListView()
        {
            // If the list is already showing, then do nothing.
            if (!isGridViewShowing)
            {
                return;
            }

            isGridViewShowing = false;

            ViewModel.IncrementRunningOperationCount();
            PhotoGrid.SizeChanged += HideProgressBar;

            Dispatcher.BeginInvoke(() =>
            {
                PhotoGrid.LayoutMode = LongListSelectorLayoutMode.List;
                PhotoGrid.GridCellSize = Size.Empty;
                PhotoGrid.IsGroupingEnabled = true;
                PhotoGrid.GroupHeaderTemplate = Application.Current.Resources["FeedItemLongListSelectorHeaderTemplate"] as DataTemplate;
                PhotoGrid.ItemTemplate = Application.Current.Resources["FeedItemLongListSelectorItemTemplate"] as DataTemplate;
                PhotoGrid.Margin = new Thickness(0, 0, 0, 1);
            });
        }

        /// <summary>
        /// Unsubscribes first so one layout switch produces exactly one decrement, then removes the
        /// temporary one-pixel margin.
        /// </summary>
        private void HideProgressBar(object sender, System.EventArgs e)
        {
            PhotoGrid.SizeChanged -= HideProgressBar;
            PhotoGrid.Margin = new Thickness(0);
            ViewModel.DecrementRunningOperationCount();
        }

        private void Gridview_OnChecked(object sender, System.EventArgs eventArgs)
        {
            this.SetupGridView();
        }

        private void Listview_OnChecked(object sender, System.EventArgs eventArgs)
        {
            this.SetupListView();
        }

        
        /// <summary>
        /// PhotoGrid is passed as the sender rather than the object that raised the event.
        /// </summary>
        public void FeedList_LayoutUpdated(object sender, System.EventArgs e)
        {
            if (feedItemDisplayManager != null)
            {
                feedItemDisplayManager.FeedList_LayoutUpdated(PhotoGrid, e);
            }
            
        }

        public void FeedList_ItemRealized(object sender, Microsoft.Phone.Controls.ItemRealizationEventArgs e)
        {
            if (feedItemDisplayManager == null)
            {
                return;
            }

            var viewModel = ViewModel as LocationSearchResultsViewModel;

            // The manager gets the all-loaded flag, a value of 5 and LoadNextFeedPage, and decides
            // from these whether to request the next page as this item appears.
            feedItemDisplayManager.PaginationCheckAndLoad(PhotoGrid, viewModel.AllFeedItemsLoaded, e, 5,
                viewModel.LoadNextFeedPage);

            feedItemDisplayManager.FeedList_ItemRealized(sender, e);
        }

        /// <summary>
        /// Does nothing until a Location navigation has created the view model.
        /// </summary>
        protected override void RefreshPage()
        {
            var viewModel = ViewModel as LocationSearchResultsViewModel;
            if (viewModel == null)
                return;
            viewModel.RefreshFeed();
        }

        /// <summary>
        /// The feed argument is ignored; loading state is only forwarded once the display manager
        /// exists.
        /// </summary>
        public override void FeedLoadingStarted(MainPageFeeds feed = MainPageFeeds.LocationSearchResults)
        {
            if(feedItemDisplayManager == null)
                return;
            feedItemDisplayManager.FeedLoadingStarted();
        }

        public override void FeedLoadingFinished(MainPageFeeds feed = MainPageFeeds.LocationSearchResults)
        {
            if(feedItemDisplayManager == null)
                return;
            feedItemDisplayManager.FeedLoadingFinished();
        }

        public void FeedList_ItemUnrealized(object sender, Microsoft.Phone.Controls.ItemRealizationEventArgs e)
        {
            if (feedItemDisplayManager != null)
            {
                feedItemDisplayManager.FeedList_ItemUnrealized(sender, e);
            }
        }

        public void RemoveAllMediaElements()
        {
            if (feedItemDisplayManager != null)
            {
                feedItemDisplayManager.RemoveAllMediaElements();
            }
        }

        private void OnOpenMapSelected(object sender, System.EventArgs e)
        {
            if (ViewModel != null)
            {
                // The map centre is passed as latitude then longitude; when the view model had a
                // location this is that location's coordinate, otherwise it is the map's default
                // centre.
                NavigateTo(NavigationUtility.GetNavigationUri("/views/SingleLocationMapPage.xaml"), new List<double> { MapControl.Center.Latitude, MapControl.Center.Longitude}, null);
            }
        }

        private void FeedList_ManipulationStateChanged(object sender, EventArgs e)
        {
            // The display manager is notified only when scrolling has come to rest, not on every
            // manipulation change.
            if ((sender as LongListSelector).ManipulationState == ManipulationState.Idle)
            {
                feedItemDisplayManager.FeedList_ManipulationStateChanged(PhotoGrid, e);
            }
        }
    }
}
