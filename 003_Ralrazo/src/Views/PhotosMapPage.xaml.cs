/*
 * Shows a user's geotagged photos on a map as clustered pushpins and keeps those clusters in step
 * with zooming, panning and photo deletions. Navigation creates the view model and requests the
 * photo response. The response handler sets hasAResponse and the map's Loaded handler sets
 * isDrawn, and whichever of the two runs second does the first draw. DrawPhotosOnMap asks
 * UpdateClusters for clusters from the view model's quad tree over a padded region, reuses
 * pushpins at matching coordinates, stamps every overlay it uses with one timestamp and removes
 * the rest. The static RemovedMedia set and RemovedMediaChanged flag carry deletions across
 * navigations and force a recluster on the next draw.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Maps.Controls;
using Ralrazo.Common;
using Ralrazo.Controls;
using Ralrazo.Localization;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Model;
using Ralrazo.NewCore.Utilities;
using Ralrazo.ViewModels;
using Ralrazo.Utilities;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Maps.Toolkit;

namespace Ralrazo.Views
{
    public partial class PhotosMapPage : RalrazoPage
    {
        /// <summary>
        /// Keys of the argument dictionary sent to the list page: Edit maps to a bool editing flag
        /// and Clusters maps to a List&lt;Cluster&gt;.
        /// </summary>
        public static readonly string Edit = "edit";
        public static readonly string Clusters = "clusters";

        /// <summary>
        /// Divisor used three ways: cluster width is the visible width over 8, the pan threshold is
        /// a visible side over 8, and Bounds samples in steps of map height over 8 pixels. For
        /// example, a view 40 degrees wide gives clusters 5 degrees wide.
        /// </summary>
        private const double ClusterDensity = 8;
        /// <summary>
        /// Static, so it outlives page instances. It holds media ids of photos deleted elsewhere
        /// and is cleared only when navigation creates a fresh view model.
        /// </summary>
        public static HashSet<string> RemovedMedia = new HashSet<string>();

        /// <summary>
        /// Region last clustered. It is padded to twice the visible width and height, so small pans
        /// stay inside it without reclustering.
        /// </summary>
        private Region currentRegion;
        /// <summary>
        /// Starts at -1, so any first integer zoom level differs by more than 0.5. Until a level
        /// above 2 is recorded, UpdateClusters clusters the whole world.
        /// </summary>
        private double lastZoomLevel = -1;
        /// <summary>
        /// 500 lies outside every longitude and latitude, so the first center check differs by at
        /// least 320 degrees, which is more than the threshold for any view up to 360 degrees wide.
        /// </summary>
        private double lastCenterX = 500;
        private double lastCenterY = 500;
        /// <summary>
        /// Clusters from the last recluster. The list and edit buttons pass these to the list page.
        /// </summary>
        private List<Cluster> photoClusters = new List<Cluster>();

        /// <summary>
        /// Cleared once the map has been centered on the largest cluster created during a draw.
        /// </summary>
        private bool firstTimeDisplaying = true;
        /// <summary>
        /// Set once the map control has loaded. The zoom and center handlers ignore events until
        /// both this flag and hasAResponse are true.
        /// </summary>
        private bool isDrawn;
        /// <summary>
        /// Set only when a non-empty photo response has arrived. An empty response leaves it false,
        /// so the map never draws.
        /// </summary>
        private bool hasAResponse;

        /// <summary>
        /// Media id of the photo shown full screen. Info_OnTap reads it to open that photo's page.
        /// </summary>
        private string currentItemMediaId;
        /// <summary>
        /// Set when a new id enters RemovedMedia. It forces the next draw to recluster, and
        /// UpdateClusters clears it once it recomputes.
        /// </summary>
        public static bool RemovedMediaChanged;

        public PhotosMapPage() : base(hasPhotoHeader: true)
        {
            InitializeComponent();
        }

        protected override void OnPageNavigated(NavigationEventArgs e, object param)
        {
            // The navigation parameter must be the user name. Any other parameter leaves the page
            // without a view model.
            var userName = param as string;
            if (userName == null)
            {
                return;
            }

            // The page is being returned to with its view model kept. Deletions made elsewhere are
            // merged, and if every mapped photo is now removed the no-photos message is shown; All
            // is also true for an empty list.
            if (ViewModel != null)
            {
                RemoveDeletedPhotos();
                if (GetViewModel().MappedPhotoResponse.GeoMediaList.All(media => RemovedMedia.Contains(media.MediaId)))
                {
                    Dispatcher.BeginInvoke(() => NoPhotosAvailable());
                }
            }
            else
            {
                // RemovedMedia is static, so without clearing it, ids from an earlier map would
                // persist into this one.
                RemovedMedia.Clear();

                ViewModel = new PhotosMapViewModel(this, App.ApiModel, userName);
                // MappedPhotoResponseHandler is handed to Refresh as the callback for the loaded
                // response.
                GetViewModel().Refresh(MappedPhotoResponseHandler);
                // The edit button is offered only when the user name equals the current user's key
                // formatted with the invariant culture.
                UpdateAppBar(userName.Equals(App.ApiModel.GetCurrentUserInfo(false).Key.ToString(CultureInfo.InvariantCulture)));
            }
        }

        private void RemoveDeletedPhotos()
        {
            // Copies ids from the shared DeletedPhotos list. The changed flag is raised only for
            // ids not already present, so repeated visits with the same deletions don't force
            // extra reclusters.
            if (NewCore.ViewModels.ViewModelBase.DeletedPhotos != null && NewCore.ViewModels.ViewModelBase.DeletedPhotos.Count > 0)
            {
                foreach (var photo in NewCore.ViewModels.ViewModelBase.DeletedPhotos)
                {
                    if (!RemovedMedia.Contains(photo.MediaId))
                    {
                        RemovedMedia.Add(photo.MediaId);
                        RemovedMediaChanged = true;
                    }
                }
            }
        }

        private void UpdateAppBar(bool isOwnMap)
        {
            // Buttons are cleared first so that repeated calls don't add duplicate buttons.
            ApplicationBar.Buttons.Clear();

            var listButton = CreateApplicationBarIconButton(StringLibrary.AppBar_List, MultiResImageChooserUri.ViewModeGridActiveUri);
            listButton.Click += ListButton_Click;
            ApplicationBar.Buttons.Add(listButton);

            if (isOwnMap)
            {
                var editButton = CreateApplicationBarIconButton(StringLibrary.AppBar_Edit, MultiResImageChooserUri.EditUri);
                editButton.Click += EditButton_Click;
                ApplicationBar.Buttons.Add(editButton);
            }
        }

        /// <summary>
        /// Hide dialogs and overlays if visible when the user hits the back
        /// </summary>
        /// <param name="e"></param>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {            
            // While a full-screen photo is open, back closes the photo and cancels the navigation.
            // Otherwise the map is collapsed before the page is left.
            if (PhotoGrid.Visibility == Visibility.Visible)
            {
                HideImage();
                e.Cancel = true;
            }
            else
            {
                MapControl.Visibility = Visibility.Collapsed;
            }
            base.OnBackKeyPress(e);
        }

        protected PhotosMapViewModel GetViewModel()
        {
            return ViewModel as PhotosMapViewModel;
        }

        /// <summary>
        /// Either draws overlays on the map or redraws the ones that exist
        /// </summary>
        private void MappedPhotoResponseHandler()
        {
            // An empty response shows the message and leaves the page. hasAResponse stays false,
            // so no map event ever draws.
            if (GetViewModel().MappedPhotoResponse.GeoMediaList.Count == 0)
            {
                Dispatcher.BeginInvoke(() => NoPhotosAvailable());
                return;
            }

            // If the map has already loaded, draw now with a forced recluster; otherwise
            // MapControl_Loaded draws once the map loads.
            if (isDrawn)
            {
                InvokeActionOnUiThread(() => DrawPhotosOnMap(true));
            }

            hasAResponse = true;
        }

        private void NoPhotosAvailable()
        {
            // Shows the heading and the two terms paragraphs in one dialog, then navigates back
            // once it is dismissed.
            MessageBox.Show(StringLibrary.PhotoMap_Heading + "\n\n" + StringLibrary.PhotoMap_Terms_Part1 + "\n\n" + StringLibrary.PhotoMap_Terms_Part2, StringLibrary.PhotoMap_Terms_Title, MessageBoxButton.OK);
            GoBack();
        }

        /// <summary>
        /// Draws the map overlays.
        /// </summary>
        /// <param name="forceRecluster"><c>true</c> if clusters should be recalculated.</param>
        /// <param name="forceRedraw"><c>true</c> if the currently visible overlays should be refreshed.</param>
        private void DrawPhotosOnMap(bool forceRecluster = false, bool forceRedraw = false)
        {
            // One tick value stamps every overlay kept or created in this pass.
            // RemoveUnusedOverlays then deletes each overlay carrying any other value.
            var timestamp = DateTime.Now.Ticks;

            // Without forceRedraw, nothing changes unless UpdateClusters reclustered. A pending
            // RemovedMediaChanged counts as a forced recluster. With forceRedraw, the existing
            // photoClusters are redrawn without reclustering.
            if (!forceRedraw && !UpdateClusters(forceRecluster || RemovedMediaChanged))
            {
                return;
            }

            // All overlays live in layer 0, which is created on the first draw.
            // FindExistingOverlay depends on that layer existing.
            if (!MapControl.Layers.Any())
            {
                MapControl.Layers.Add(new MapLayer());
            }

            var layer = MapControl.Layers[0];

            Cluster largest = null;
            var maxCount = 0;

            foreach (var item in photoClusters)
            {
                // Empty clusters get no overlay, and any old pin at their position loses its stamp
                // and is removed.
                if (item == null || item.GeoMediaList == null || item.GeoMediaList.Count == 0) 
                {
                    continue;
                }
                var geoCoordinate = new GeoCoordinate(item.Latitude, item.Longitude);

                // Pins are matched by exact coordinate equality, so a cluster whose center shifts
                // gets a new pin and the old pin is removed.
                var existingOverlay = FindExistingOverlay(geoCoordinate);

                if (existingOverlay == null)
                {
                    var mapOverlay = CreateNewOverlay(item, timestamp);

                    layer.Add(mapOverlay);

                    // Only newly created pins compete for largest. On the first display every pin
                    // is new.
                    if (firstTimeDisplaying && (item.GeoMediaList.Count > maxCount))
                    {
                        maxCount = item.GeoMediaList.Count;
                        largest = item;
                    }
                }
                else
                {
                    // A reused pin keeps its position and only swaps in the new cluster and
                    // timestamp, so it survives cleanup.
                    var overlayViewModel = (existingOverlay.Content as Pushpin).DataContext as PhotoClusterViewModel;

                    if (overlayViewModel != null)
                    {
                        overlayViewModel.Cluster = item;
                        overlayViewModel.Timestamp = timestamp;
                    }
                }
            }

            RemoveUnusedOverlays(layer, timestamp);

            // Centering happens once. If this pass created no pins, the attempt repeats on the
            // next draw.
            if (firstTimeDisplaying && (largest != null))
            {
                MapControl.Center = new GeoCoordinate(largest.Latitude, largest.Longitude);
                firstTimeDisplaying = false;
            }
        }

        /// <summary>
        /// Removes the old overlays from the map once the new ones have been drawn.
        /// </summary>
        /// <param name="layer">The layer.</param>
        /// <param name="timestamp">The timestamp which will be found in the used overlays</param>
        private void RemoveUnusedOverlays(Microsoft.Phone.Maps.Controls.MapLayer layer, long timestamp)
        {
            // Assumes every overlay holds a Pushpin with a PhotoClusterViewModel, as
            // CreateNewOverlay builds them. ToList snapshots the matches because the layer can't
            // be modified while it is being enumerated.
            var oldOverlays = layer.Where(item => ((PhotoClusterViewModel)((Pushpin)item.Content).DataContext).Timestamp != timestamp).ToList();

            foreach (var overlay in oldOverlays)
            {
                layer.Remove(overlay);
            }
        }

        /// <summary>
        /// Creates a new overlay for the map.
        /// </summary>
        /// <param name="item">The cluster item to be used as the overlay data</param>
        /// <param name="timestamp">The overlay number that will distinguish which overlays should be removed when the map is refreshed</param>
        /// <returns></returns>
        private MapOverlay CreateNewOverlay(Cluster item, long timestamp)
        {
            // The DataContext carries the cluster and the stamp; the tap handler and
            // RemoveUnusedOverlays read them back.
            var pushpin = new Pushpin
                          {
                              Style = Application.Current.Resources["PushPinOneImage"] as Style,
                              DataContext = new PhotoClusterViewModel{Cluster = item, Timestamp = timestamp}
                          };
            pushpin.Tap += OnTap_Pin;

            var mapOverlay = new MapOverlay
                             {
                                 Content = pushpin,
                                 GeoCoordinate = new GeoCoordinate(item.Latitude, item.Longitude),
                                 PositionOrigin = new Point(0.5, 0.5),
                             };
            return mapOverlay;
        }

        /// <summary>
        /// Finds the the existing overlay.
        /// </summary>
        /// <param name="geoCoordinate">The geo coordinate of the overlay</param>
        /// <returns></returns>
        private MapOverlay FindExistingOverlay(GeoCoordinate geoCoordinate)
        {
            // Returns the first match in layer 0. That layer must already exist, which
            // DrawPhotosOnMap ensures before calling this.
            return MapControl.Layers[0].FirstOrDefault(overlay => overlay.GeoCoordinate.Equals(geoCoordinate));
        }

        /// <summary>
        /// Updates the photo clusters by bounds.
        /// </summary>
        /// <param name="forceRecluster"><c>true</c> if the clusters should be recalculated.</param>
        /// <returns><c>true</c> if any updates were made</returns>
        private bool UpdateClusters(bool forceRecluster)
        {
            var bounds = Bounds(MapControl);

            // Returns false when no corners could be measured, so nothing is drawn.
            if (bounds == null)
            {
                return false;
            }

            // On the first call, and whenever the last recorded zoom is 2 or lower (including the
            // initial -1), the whole world is clustered. This path never returns false.
            if (currentRegion == null || lastZoomLevel <= 2 /*Min zoomlevel*/)
            {
                currentRegion = new Region(-180, 90, 180, -90);
            }
            else
            {
                var newBounds = new Region(bounds.West, bounds.North, bounds.East, bounds.South);
                // Reclusters only when forced or when the visible area has left the padded region.
                if (forceRecluster || !currentRegion.ContainsRegion(newBounds))
                {
                    var regionWidth = newBounds.Right - newBounds.Left;
                    var regionHeight = newBounds.Top - newBounds.Bottom;
                    // Example: a visible area 10 wide by 6 high centered at longitude 20, latitude
                    // 40 gives a region spanning longitudes 10 to 30 and latitudes 34 to 46.
                    currentRegion = new Region(newBounds.CenterX - regionWidth, newBounds.CenterY + regionHeight, newBounds.CenterX + regionWidth, newBounds.CenterY - regionHeight);
                }
                else
                {
                    return false;
                }
            }

            // Cleared here because the recluster below absorbs any pending deletions.
            RemovedMediaChanged = false;
            // Example: a view 16 degrees wide gives clusters 2 degrees wide.
            var width = bounds.WidthInDegrees / ClusterDensity;
            photoClusters = GetViewModel().PhotoQuadTree.GetClustersInRegion(currentRegion, width);

            return true;
        }

        private void MapControl_ZoomLevelChanged(object sender, MapZoomLevelChangedEventArgs e)
        {
            if ((GetViewModel() == null) || (GetViewModel().PhotoQuadTree == null) || !isDrawn || !hasAResponse)
            {
                return;
            }

            // The zoom is truncated to an integer, and anything below 2.5 counts as 2. A redraw
            // happens only when that integer changes, e.g. from 5 at 5.9 to 6 at 6.2.
            var newZoomLevel = (int)MapControl.ZoomLevel;

            if (MapControl.ZoomLevel < 2.5)
            {
                newZoomLevel = 2;
            }

            var change = Math.Abs(newZoomLevel - lastZoomLevel);

            if (change > 0.5)
            {
                lastZoomLevel = newZoomLevel;
                DrawPhotosOnMap(true);
            }
        }

        private void MapControl_CenterChanged(object sender, MapCenterChangedEventArgs e)
        {
            if ((GetViewModel() == null) || (GetViewModel().PhotoQuadTree == null) || !isDrawn || !hasAResponse)
            {
                return;
            }

            var centerX = MapControl.Center.Longitude;
            var centerY = MapControl.Center.Latitude;
            
            var bounds = Bounds(MapControl);

            if (bounds == null)
            {
                return;
            }

            // Redraws only after the center moves more than one eighth of the visible width or
            // height. The last center is updated only on a redraw, so small moves add up until
            // they cross the threshold.
            if (Math.Abs(centerX - lastCenterX) > (bounds.WidthInDegrees / ClusterDensity) ||
                Math.Abs(centerY - lastCenterY) > (bounds.HeightInDegrees / ClusterDensity)  )
            {
                // No forced recluster, so UpdateClusters reclusters only if the view has left the
                // padded region.
                DrawPhotosOnMap();

                lastCenterX = centerX;
                lastCenterY = centerY;
            }
        }
        
        /// <summary>
        /// Gets the bounds of a map, stepping in from the top and bottom edges until both corners map to a coordinate
        /// </summary>
        /// <param name="map">The map</param>
        /// <returns>The bounds of the sampled area of the map, or null if none could be found</returns>
        public static LocationRectangle Bounds(Map map)
        {
            GeoCoordinate topLeft = null;
            GeoCoordinate bottomRight = null;

            // Samples downward from the top edge and upward from the bottom edge, in steps of one
            // eighth of the height, e.g. 0, 100, ..., 700 on an 800-pixel map. A corner that
            // doesn't map to a coordinate comes back null and is retried on the next step. The two
            // corners may come from different rows. A map with zero height returns null.
            for (int i = 0; i < map.ActualHeight; i += (int)(map.ActualHeight / ClusterDensity))
            {
                if(topLeft == null)
                {
                    topLeft = map.ConvertViewportPointToGeoCoordinate(new Point(0, i));
                }
                if (bottomRight == null)
                {
                    bottomRight = map.ConvertViewportPointToGeoCoordinate(new Point(map.ActualWidth, map.ActualHeight - i));
                }

                if (topLeft != null && bottomRight != null)
                {
                    return new LocationRectangle(topLeft, bottomRight);
                }
            }

            return null;
        }

        /// <summary>
        /// draws the markers on the map using current bounds.  Since the markers aren't known before the map is loaded, 
        /// they are not added until either they load the information, or loading the map, if the information has already been loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="routedEventArgs"></param>
        private void MapControl_Loaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // If the response came first, deletions are merged and the draw happens now. Otherwise
            // isDrawn lets the response handler draw later.
            if (hasAResponse)
            {
                RemoveDeletedPhotos();

                DrawPhotosOnMap();
            }

            isDrawn = true;
        }

        /// <summary>
        /// Either zooms to the marker clicked (if it is not max zoom and if there is more than one image in the cluster) or displays single image in full screen
        /// </summary>
        /// <param name="sender">The object that sent the event</param>
        /// <param name="e"></param>
        private void OnTap_Pin(object sender, System.Windows.Input.GestureEventArgs e)
        {
            var control = sender as Pushpin;
            if(control == null)
            {
                return;
            }

            var clusterViewModel = control.DataContext as PhotoClusterViewModel;
            if(clusterViewModel==null)
            {
                return;
            }
            
            // A single photo opens full screen. A larger cluster zooms in below level 16, and at
            // level 16 or above it opens the list page with just that cluster.
            if (clusterViewModel.PhotoCount == 1)
            {
                ShowPinImage(clusterViewModel);
                return;
            }

            if (MapControl.ZoomLevel < 16)
            {
                ZoomToPinCluster(clusterViewModel);
                return;
            }

            NavigateTo(NavigationUtility.GetNavigationUri("/views/PhotoMapListPage.xaml"), CreatePhotoMapListPageArgs(clusterViewModel));
        }

        private void ZoomToPinCluster(PhotoClusterViewModel clusterViewModel)
        {
            // The rectangle arguments are north, west, south and east, taken from the cluster's
            // extremes, with a 10-pixel margin.
            MapControl.SetView(new LocationRectangle(clusterViewModel.Cluster.MaxLatitude, clusterViewModel.Cluster.MinLongitude, clusterViewModel.Cluster.MinLatitude, clusterViewModel.Cluster.MaxLongitude), new Thickness(10), MapAnimationKind.Parabolic);
        }

        private void ShowPinImage(PhotoClusterViewModel clusterViewModel)
        {
            // MediaUrl must be absolute, because the Uri(string) constructor rejects relative
            // strings.
            DisplayPhoto.Source = new BitmapImage(new Uri(clusterViewModel.MediaUrl));
            currentItemMediaId = clusterViewModel.MediaId;
            PhotoGrid.Visibility = Visibility.Visible;
            // The app bar is hidden while the photo is shown; HideImage restores it.
            ApplicationBar.IsVisible = false;
            ShowImageAnimation.Begin();
        }

        private Dictionary<string, object> CreatePhotoMapListPageArgs(PhotoClusterViewModel clusterViewModel, bool isEditing = false)
        {
            var queryString = new Dictionary<string, object> { { Edit, isEditing } };

            // The single cluster is wrapped in a list, so the list page receives the same shape as
            // from the app bar buttons.
            var clusters = new List<Cluster> { clusterViewModel.Cluster };
            queryString.Add(Clusters, clusters);

            return queryString;
        }

        private Dictionary<string, object> CreatePhotoMapListPageArgs(IEnumerable<Cluster> clusters, bool isEditing = false)
        {
            var queryString = new Dictionary<string, object> { { Edit, isEditing } };

            // The list page always receives a List<Cluster>, whatever sequence is passed in.
            var clusterList = clusters.ToList();
            queryString.Add(Clusters, clusterList);

            return queryString;
        }

        private void DisplayPhoto_OnTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            HideImage();
        }

        private void UIElement_OnManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            // Any drag or swipe that ends on the photo closes it.
            HideImage();
        }

        public void HideImage()
        {
            ApplicationBar.IsVisible = true;
            // PhotoGrid itself stays visible here; HideLargeImage collapses it. Until that runs,
            // the back key still treats the photo as open.
            HideImageAnimation.Begin();
        }

        private void HideLargeImage(object sender, EventArgs e)
        {
            PhotoGrid.Visibility = Visibility.Collapsed;
        }

        private void Info_OnTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Closes the overlay before opening the page for the media id stored by ShowPinImage.
            HideImage();
            // Go to the photo page
            NavigateTo(NavigationUtility.GetNavigationUri("/views/photopage.xaml"), currentItemMediaId);
        }

        /// <summary>
        /// goes to the list view of the map
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void ListButton_Click(object sender, EventArgs eventArgs)
        {
            // Passes the last clustered set, which covers the padded region and not just the
            // visible area.
            NavigateTo(NavigationUtility.GetNavigationUri("/views/PhotoMapListPage.xaml"), CreatePhotoMapListPageArgs(photoClusters));
        }

        /// <summary>
        /// goes to the list view of the map in editing mode
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void EditButton_Click(object sender, EventArgs eventArgs)
        {
            // Same clusters in editing mode. This button exists only on the user's own map.
            NavigateTo(NavigationUtility.GetNavigationUri("/views/PhotoMapListPage.xaml"), CreatePhotoMapListPageArgs(photoClusters, true));
        }
    }
}
