/*
 * Shows a user's profile feed in the PhotoGrid list, backed by a ProfileViewModel that is stored
 * as the DataContext. Initialize, or OnLoading on its first call, creates that view model and uses
 * the navigation parameter to choose whose profile to load and whether it is the signed-in user's.
 * Later calls only ask the view model to check for a refresh. The grid and list toggles swap the
 * list's layout on the dispatcher and hold a running-operation count until HideProgressBar sees
 * the next size change. Item realization, layout and manipulation events go to
 * FeedItemDisplayManager, which also triggers paging through LoadNextFeedPage.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralrazo.NewCore.Contracts.DTOs;
using Ralrazo.Utilities;
using Ralrazo.ViewModels;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;
using Ralrazo.Views;
using Ralrazo.Helpers;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Logging;
using Ralrazo.NewCore.ViewModels;
using System.Windows.Controls.Primitives;
namespace Ralrazo.Controls
{
    public partial class ProfileFeedControl : RalrazoFeedControl, IFeedItemDisplayManager
    {
        #region Fields
        /// <summary>
        /// Set by ExtrasMenuOpened and cleared by ExtrasMenuClosed.
        /// </summary>
        private bool extrasOpened;
        /// <summary>
        /// True only when the loaded profile belongs to the signed-in user, as decided in
        /// Initialize.
        /// </summary>
        private bool shouldRefreshProfile;
        /// <summary>
        /// Context menu taken from the extras button when it loads, and opened on tap.
        /// </summary>
        private ContextMenu extras;
        /// <summary>
        /// Wraps PhotoGrid. It is created in the constructor, so every handler that checks it for
        /// null finds it set after construction.
        /// </summary>
        public FeedItemDisplayManager FeedItemDisplayManager;
        /// <summary>
        /// UI operations passed to Initialize. It is null until then, so the navigation handlers
        /// that use it need Initialize to have run.
        /// </summary>
        private IUiOperations page;
        #endregion
        #region Initialization
        /// <summary>
        /// Reads through ViewModel, so DataContext must already hold a ProfileViewModel.
        /// </summary>
        public User User
        {
            get
            {
                return this.ViewModel.User;
            }
        }
        /// <summary>
        /// Kept in DataContext so the XAML bindings use the same object. The getter returns null
        /// while DataContext holds anything else.
        /// </summary>
        ProfileViewModel ViewModel
        {
            get
            {
                return this.DataContext as ProfileViewModel;
            }
            set
            {
                this.DataContext = value;
            }
        }
        /// <summary>
        /// Grid counts as the starting layout, so SetupGridView does nothing until SetupListView
        /// has run.
        /// </summary>
        private bool isGridViewShowing = true;
        public ProfileFeedControl()
        {
            InitializeComponent();            
            // PhotoGrid only exists once InitializeComponent has run, so the manager is built
            // after it.
            FeedItemDisplayManager = new FeedItemDisplayManager(this.PhotoGrid);
        }
        #endregion
        #region Public Methods
        public void RefreshFeed()
        {
            if (this.ViewModel == null)
            {
                return;
            }
            this.ViewModel.Refresh();
        }
        public void CheckRefresh()
        {
            if (this.ViewModel == null)
            {
                return;
            }
            this.ViewModel.CheckRefresh(); 
        }
        /// <summary>
        /// A NullReferenceException from ScrollTo is logged and swallowed rather than passed to the
        /// caller.
        /// </summary>
        public void ScrollToTop()
        {
            if (this.IsInitialized && this.PhotoGrid.ListHeader != null)
            {
                try
                {
                    this.PhotoGrid.ScrollTo(this.PhotoGrid.ListHeader);
                }
                catch (NullReferenceException)
                {
                    Logger.Debug("NullReferenceException caught in ProfileFeedControl.ScrollToTop()");
                }
            }
        }
        /// <summary>
        /// When the flag is set, this refreshes the feed as a side effect before returning the
        /// flag.
        /// </summary>
        protected bool ShouldRefreshProfile()
        {
            if (this.shouldRefreshProfile)
            {
                this.RefreshFeed();
            }
            return this.shouldRefreshProfile;
        }
        /// <summary>
        /// Detaches a handler that was attached by Initialize. It does nothing when there is no
        /// view model yet.
        /// </summary>
        public void RemoveEvent(EventHandler<ProfileViewModel.ProfileLoadedEventArgs> profileLoadedEvent)
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.ProfileLoadedEvent -= profileLoadedEvent;
            }
        }
        /// <summary>
        /// Full setup happens only while no view model exists. A later call just runs CheckRefresh.
        /// </summary>
        public void Initialize(IUiOperations uiOperations, object param, EventHandler<ProfileViewModel.ProfileLoadedEventArgs> profileLoadedEvent = null)
        {
            this.page = uiOperations;
            var localStorage = new LocalStorageHelper();
            var currentUser = App.ApiModel.GetCurrentUserInfo();
            // Cleared on every call, and only the first-time branch can set it again, so a
            // repeated call leaves it false.
            this.shouldRefreshProfile = false;
            if (this.ViewModel == null)
            {
                this.ViewModel = new ProfileViewModel(new WebClientHelper(), App.ApiModel, localStorage, multiThreaded: false);
                if (profileLoadedEvent != null)
                {
                    this.ViewModel.ProfileLoadedEvent += profileLoadedEvent;
                }
                // A null parameter means the signed-in user's own profile.
                if (param == null)
                {
                    this.shouldRefreshProfile = true;
                    this.ViewModel.Initialise(currentUser);
                }
                else
                {
                    // A string parameter is a username. A match with the signed-in user loads the
                    // current user's record, and any other name is loaded by username alone.
                    if (param is string)
                    {
                        var username = param as string;
                        if (username == currentUser.Username)
                        {
                            this.shouldRefreshProfile = true;
                            this.ViewModel.Initialise(currentUser);
                        }
                        else
                        {
                            this.ViewModel.Initialise(null, username);
                        }
                    }
                    else
                    {
                        if (param is User)
                        {
                            if ((param as User).Username == currentUser.Username)
                            {
                                this.shouldRefreshProfile = true;
                                this.ViewModel.Initialise(currentUser);
                            }
                            else
                            {
                                this.ViewModel.Initialise(param as User);
                            }
                        }
                        else
                        {
                            // UpdateParam runs on the passed item whether or not it is the
                            // signed-in user. A parameter of any other type leaves the view model
                            // uninitialised, but CheckRefresh still runs and IsInitialized is
                            // still set.
                            if (param is UserItemViewModel)
                            {
                                if ((param as UserItemViewModel).User.Username == currentUser.Username)
                                {
                                    this.shouldRefreshProfile = true;
                                    this.ViewModel.Initialise(currentUser);
                                }
                                else
                                {
                                    this.ViewModel.Initialise(param as UserItemViewModel);
                                }
                                (param as UserItemViewModel).User.UpdateParam();
                            }
                        }
                    }
                }
                this.ViewModel.CheckRefresh();
                // OnLoading reads this flag to decide between Initialize and CheckRefresh.
                this.IsInitialized = true;
            }
            else
            {
                this.ViewModel.CheckRefresh();
            }
        }
        #endregion
        #region Event Handlers
        private void PART_ItemExtras_OnLoaded(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                // Runs for each extras button that loads, so the menu of the last button loaded is
                // the one kept.
                this.extras = ContextMenuService.GetContextMenu(button);
            }
        }
        private void ExtrasMenu_OnTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (this.extras != null)
            {
                this.extras.IsOpen = true;
            }
        }
        private void ExtrasMenuOpened(object sender, RoutedEventArgs e)
        {
            if (this.extrasOpened)
            {
                return;
            }
            this.extrasOpened = true;
        }
        private void ExtrasMenuClosed(object sender, RoutedEventArgs e)
        {
            this.extrasOpened = false;
        }
        public void OnLoading(IUiOperations uiOperations, object param)
        {
            if (!this.IsInitialized)
            {
                this.Initialize(uiOperations, param);
            }
            else
            {
                this.CheckRefresh();
            }
        }

        /// <summary>
        /// The SizeChanged hook is attached before the deferred layout swap, so the first size
        /// change after the swap decrements the count taken here. The bottom margin set here is
        /// reset to zero by HideProgressBar.
        /// </summary>
        private void SetupGridView()
        {
            if (this.isGridViewShowing)
            {
                return;
            }

            this.isGridViewShowing = true;

            const string RunningOperation = "SetupGridView";

            ViewModel.IncrementRunningOperationCount(RunningOperation);
            this.PhotoGrid.SizeChanged += HideProgressBar;

            Dispatcher.BeginInvoke(() =>
            {
                PhotoGrid.LayoutMode = LongListSelectorLayoutMode.Grid;
                PhotoGrid.GridCellSize = new Size(160, 160);
                PhotoGrid.ItemTemplate = Application.Current.Resources["FeedItemGridTemplateOuterBox"] as DataTemplate;
                PhotoGrid.IsGroupingEnabled = false;
                PhotoGrid.GroupHeaderTemplate = null;
                PhotoGrid.Margin = new Thickness(0, 0, 0, 1);
            });
        }

        /// <summary>
        /// Mirrors SetupGridView but turns grouping on with its header template. It is guarded the
        /// same way, so repeated checks of the list toggle take no extra count.
        /// </summary>
        private void SetupListView()
        {
            if (!this.isGridViewShowing)
            {
                return;
            }

            this.isGridViewShowing = false;
            const string RunningOperation = "SetupListView";

            ViewModel.IncrementRunningOperationCount(RunningOperation);
            this.PhotoGrid.SizeChanged += HideProgressBar;

            Dispatcher.BeginInvoke(() =>
            {
                PhotoGrid.LayoutMode = LongListSelectorLayoutMode.List;
                // Size.Empty clears the fixed cell size that grid mode set.
                PhotoGrid.GridCellSize = Size.Empty;
                PhotoGrid.IsGroupingEnabled = true;
                PhotoGrid.GroupHeaderTemplate = Application.Current.Resources["FeedItemLongListSelectorHeaderTemplate"] as DataTemplate;
                PhotoGrid.ItemTemplate = Application.Current.Resources["FeedItemLongListSelectorItemTemplate"] as DataTemplate;
                PhotoGrid.Margin = new Thickness(0, 0, 0, 1);
            });
        }

        /// <summary>
        /// Unsubscribes itself first, so it runs once for each Setup call and each decrement
        /// matches exactly one increment.
        /// </summary>
        private void HideProgressBar(object sender, EventArgs e)
        {
            this.PhotoGrid.SizeChanged -= HideProgressBar;
            this.PhotoGrid.Margin = new Thickness(0);
            ViewModel.DecrementRunningOperationCount();
        }

        private void Gridview_OnChecked(object sender, EventArgs eventArgs)
        {
            this.SetupGridView();
        }

        private void Listview_OnChecked(object sender, EventArgs eventArgs)
        {
            this.SetupListView();
        }

        public void FeedList_LayoutUpdated(object sender, EventArgs e)
        {
            if (this.FeedItemDisplayManager != null)
            {
                this.FeedItemDisplayManager.FeedList_LayoutUpdated(this.PhotoGrid, e);
            }
        }

        public void FeedList_ItemRealized(object sender, ItemRealizationEventArgs e)
        {
            if (this.FeedItemDisplayManager == null)
            {
                return;
            }

            // Needs a view model. It passes the all-loaded flag, the threshold 5 and the page
            // loader so the manager can decide whether to fetch the next page before it does its
            // own realization work.
            this.FeedItemDisplayManager.PaginationCheckAndLoad(this.PhotoGrid, this.ViewModel.AllFeedItemsLoaded, e, 5, this.ViewModel.LoadNextFeedPage);
            this.FeedItemDisplayManager.FeedList_ItemRealized(sender, e);
        }

        public void FeedList_ItemUnrealized(object sender, ItemRealizationEventArgs e)
        {
            if (this.FeedItemDisplayManager != null)
            {
                this.FeedItemDisplayManager.FeedList_ItemUnrealized(sender, e);
            }
        }

        public void RemoveAllMediaElements()
        {
            if (FeedItemDisplayManager != null)
            {
                FeedItemDisplayManager.RemoveAllMediaElements();
            }
        }

        private void GoToEditProfile(object sender, EventArgs e)
        {
            page.NavigateTo(NavigationUtility.GetNavigationUri("/views/editprofilepage.xaml"));
        }

        private void ProfilePicture_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Only the signed-in user's own profile allows changing the picture. This handler
            // navigates through the view model's UiOperations, not through page.
            if (ViewModel.CurrentUser)
            {
                ViewModel.UiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/ChangeProfilePicturePage.xaml"));
            }
        }

        private void ProfileGridListHeaderControl_OnPhotoMapsButtonClicked(object sender, EventArgs e)
        {
            // The map page gets only the user id, while the photos-of-you page below gets the
            // whole User.
            page.NavigateTo(NavigationUtility.GetNavigationUri("/views/PhotosMapPage.xaml"), ViewModel.UserId);
        }

        private void ProfileGridListHeaderControl_OnPhotosOfYouButtonClicked(object sender, EventArgs e)
        {
            page.NavigateTo(NavigationUtility.GetNavigationUri("/views/PhotosOfYouPage.xaml"), ViewModel.User);
        }

        #endregion

        private void PhotoGrid_OnManipulationStateChanged(object sender, EventArgs e)
        {
            if (this.FeedItemDisplayManager != null)
            {
                // Forwards only when scrolling has come to rest (Idle), not on each intermediate
                // manipulation state.
                if ((sender as LongListSelector).ManipulationState == System.Windows.Controls.Primitives.ManipulationState.Idle)
                {
                    this.FeedItemDisplayManager.FeedList_ManipulationStateChanged(this.PhotoGrid, e);
                }
            }
        }
    }
}
