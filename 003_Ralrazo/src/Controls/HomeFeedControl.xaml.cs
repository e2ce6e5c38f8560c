/*
 * Hosts the home feed list. It creates or reuses a HomeViewModel as its DataContext, and forwards
 * the list's realization, layout and manipulation events to a FeedItemDisplayManager for
 * pagination and item handling. When the control loads it starts an update check and only logs the
 * results. Scrolling to the top is deferred through the scrollToTop flag, which ResetToTop sets
 * and CheckScrollToTop clears. The commentsHidden flag makes the first realized items switch
 * comments on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Logging;
using Ralrazo.NewCore.ViewModels;
using Ralrazo.Utilities;
using Ralrazo.Views;
using Microsoft.Phone.Controls;
using Windows.Phone.Apps;
using Ralrazo.NewCore.Navigation;

namespace Ralrazo.Controls
{
  public partial class HomeFeedControl : RalrazoFeedControl, IFeedItemDisplayManager
  {
    /// <summary>
    /// Pending request to scroll to the first item, cleared by CheckScrollToTop once it runs,
    /// either immediately or when the list is idle.
    /// </summary>
    private bool scrollToTop;
    /// <summary>
    /// Starts true so the first realized item calls ToggleCommentVisibility(true). It stays true
    /// until at least one feed group has been found.
    /// </summary>
    private bool commentsHidden;

    public readonly FeedItemDisplayManager FeedItemDisplayManager;

    public HomeFeedControl()
    {
      InitializeComponent();

      commentsHidden = true;

      // The handlers are subscribed once for each control instance and only write log entries.
      UpdateServiceClient.UpdateCheckCompleted += UpdateServiceClientUpdateCheckCompleted;
      UpdateServiceClient.UpdateCheckError += UpdateServiceClientUpdateCheckError;
      UpdateServiceClient.DefaultUpdateAlertActioned += UpdateServiceClientDefaultUpdateAlertActioned;

      // Built on the list created by InitializeComponent, so it must come after that call.
      FeedItemDisplayManager = new FeedItemDisplayManager(FeedList);
    }

    private HomeViewModel ViewModel
    {
      get { return DataContext as HomeViewModel; }
      set { DataContext = value; }
    }

    public HomeViewModel Initialize(IUiOperations uiOperations)
    {
      // An existing DataContext view model is reused, so repeated calls return the same instance
      // and feed.
      if (ViewModel == null)
      {
        ViewModel = new HomeViewModel(App.ApiModel, App.GetUploadViewModel(uiOperations));
        ViewModel.Initialise(true);
      }

      return ViewModel;
    }

    public void OnLoading(IUiOperations uiOperations)
    {
      if (ViewModel == null)
      {
        Initialize(uiOperations);
      }

      // When any upload operation is pending, a scroll back to the first item is requested.
      if (ViewModel != null && ViewModel.UploadViewModel.OperationsInProgress.Count > 0)
      {
        ResetToTop();
      }

      // Results arrive through the three handlers subscribed in the constructor.
      UpdateServiceClient.CheckAsync(false);
    }
    
    public void UpdateViewModel(HomeViewModel viewModel)
    {
      ViewModel = viewModel;
    }

    public void RefreshFeed()
    {
      if (ViewModel != null)
      {
        ViewModel.RefreshCommand.Execute(null);
      }
    }

    public void ScrollToTop()
    {
      // An empty feed has no first item, so the scroll is skipped.
      if (ViewModel != null && ViewModel.FeedItems.Count > 0)
      {
        try
        {
          FeedList.ScrollTo(ViewModel.FeedItems.First());
        }
        catch (NullReferenceException)
        {
          Logger.Debug("NullReferenceException caught in HomeFeedControl.ScrollToTop()");
        }
      }
    }

    #region Pagination
    public void FeedList_ItemRealized(object sender, ItemRealizationEventArgs e)
    {
      if (FeedItemDisplayManager != null)
      {
        // Passes 5 and LoadNextFeedPage to the manager's pagination check. ViewModel is read here,
        // so it must be set before items are realized.
        FeedItemDisplayManager.PaginationCheckAndLoad(FeedList, ViewModel.AllItemsLoaded, e, 5, ViewModel.LoadNextFeedPage);
        FeedItemDisplayManager.FeedList_ItemRealized(sender, e);
      }

      if (commentsHidden)
      {
        ToggleCommentVisibility(true);
      }
    }

    public void FeedList_LayoutUpdated(object sender, EventArgs e)
    {
      if (FeedItemDisplayManager != null)
      {
        CheckScrollToTop();
        FeedItemDisplayManager.FeedList_LayoutUpdated(FeedList, e);
      }
    }

    public void FeedList_ManipulationStateChanged(object sender, EventArgs e)
    {
      // A pending scroll is performed only once the list is idle, so it does not cut into a user's
      // swipe.
      CheckScrollToTop(true);

      var list = sender as LongListSelector;

      // Only the transition to Idle is forwarded to the display manager.
      if (list != null && list.ManipulationState == ManipulationState.Idle && FeedItemDisplayManager != null)
      {
        FeedItemDisplayManager.FeedList_ManipulationStateChanged(FeedList, e);
      }
    }

    private void CheckScrollToTop(bool moveOnIdle = false)
    {
      // With moveOnIdle false, as on layout updates, the check runs in any state. With true it
      // waits for Idle, and the flag stays set until then.
      if (!moveOnIdle || FeedList.ManipulationState == ManipulationState.Idle)
      {
        if (scrollToTop && FeedList != null && FeedList.ItemsSource != null && FeedList.ItemsSource.Count > 0
          && FeedList.ItemsSource[0] != null)
        {
          // Queued on the Dispatcher so the scroll runs after the current event handling.
          Dispatcher.BeginInvoke(() => FeedList.ScrollTo(FeedList.ItemsSource[0]));
        }

        // Cleared even when nothing could be scrolled, for example with an empty ItemsSource, so a
        // later load does not jump.
        scrollToTop = false;
      }
    }

    public void ResetToTop()
    {
      // If the list is being manipulated, the flag stays set and the next idle change or layout
      // update performs the scroll.
      scrollToTop = true;
      CheckScrollToTop(true);
    }

    /// <summary>
    /// Occurs when the update check is complete and the user choice (if any) has been obtained.
    /// </summary>
    private void UpdateServiceClientDefaultUpdateAlertActioned(object sender, UpdateEventArgs e)
    {
      if ((null != e) && (null != e.Response))
      {
        Logger.Info(
          "Update check completed: " + string.Format("Service Action = {0}, User Action = {1}", e.Response.Action,
            e.DefaultAlertActionResult));
      }
    }

    /// <summary>
    /// Occurs when the update check completes successfully.
    /// </summary>
    private void UpdateServiceClientUpdateCheckCompleted(object sender, UpdateEventArgs e)
    {
      if ((null != e) && (null != e.Response))
      {
        Logger.Info("Update check completed: " +
                    string.Format(" Action = {0}.", e.Response.Action));
      }
    }
		
		/// <summary>
		/// Occurs when the update check failed.
		/// </summary>
		private void UpdateServiceClientUpdateCheckError(object sender, UpdateEventArgs e)
		{
		  if ((null != e) && (null != e.Response))
		  {
		    Logger.Info("Update check completed: " +
		                string.Format(" Error = {0}.", e.Response.Message));
		  }
		}
    #endregion

    public void FeedList_ItemUnrealized(object sender, ItemRealizationEventArgs e)
    {
      if (FeedItemDisplayManager != null)
      {
        FeedItemDisplayManager.FeedList_ItemUnrealized(sender, e);
      }
    }

    public void RemoveAllMediaElements()
    {
      if (FeedItemDisplayManager != null)
      {
        FeedItemDisplayManager.RemoveAllMediaElements();
      }
    }

    public void ToggleCommentVisibility(bool showComments)
    {
      if (FeedList.ItemsSource == null) return;

      // Only groups of type List<FeedItemViewModel> count. The first item of each group gets
      // IsNavigating, set to the inverse of showComments.
      foreach (var item in FeedList.ItemsSource.OfType<List<FeedItemViewModel>>().Select(list => list[0]))
      {
        item.IsNavigating = !showComments;
        // Set only inside the loop, so with no matching groups commentsHidden keeps its previous
        // value.
        commentsHidden = !showComments;
      }
    }

    private void FindFacebookFriends_OnClick(object sender, RoutedEventArgs e)
    {
        if (ViewModel == null)
        {
            return;
        }

        // Records that the friend-finding flow started from the home feed before navigating.
        FindFriendsFlow.SetCurrentFlow(FlowType.FromHome);

        ViewModel.UiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/findfriendspage.xaml"), null, null);
    }
  }
}
