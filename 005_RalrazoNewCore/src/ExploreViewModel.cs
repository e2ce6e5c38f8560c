/*
 * Loads popular media into a feed list and offers commands to refresh it and to open the search
 * page. Initialise loads only once, while RefreshCommand forces a reload. Each load raises the
 * running-operation count before calling GetPopularMedia, and FeedLoaded lowers it on both success
 * and failure, so the count stays balanced. A valid reply replaces FeedItems on the UI thread with
 * at most 15 items.
 */
using System.Windows.Input;
using Ralrazo.NewCore.Interfaces;
using System;
using System.Collections.ObjectModel;
using Ralrazo.NewCore.Navigation;
using Ralrazo.NewCore.ViewModels;

namespace Ralrazo.NewCore
{
    public class ExploreViewModel : ViewModelBase
    {
        private readonly IRalrazoModel apiModel;
        private readonly ICommand navigateToSearchCommand;
        private readonly ICommand refreshCommand;
        private ObservableCollection<FeedItemViewModel> feedItems;
        /// <summary>
        /// Stops repeat calls to Initialise from reloading; the refresh command does not check it.
        /// </summary>
        private bool initialised;

        public ExploreViewModel(IRalrazoModel apiModel)
        {
            initialised = false;
            this.apiModel = apiModel;
            navigateToSearchCommand = new DelegateCommand(NavigateToSearchAction);
            refreshCommand = new DelegateCommand(OnRefreshCommand);
        }

        public ICommand RefreshCommand
        {
            get
            {
                return refreshCommand;
            }
        }

        public ObservableCollection<FeedItemViewModel> FeedItems
        {
            get
            {
                return feedItems;
            }
            set
            {
                SetProperty(ref feedItems, value, "FeedItems");
            }
        }

        public ICommand NavigateToSearchCommand
        {
            get
            {
                return navigateToSearchCommand;
            }
        }

        public void Initialise()
        {
            if (!initialised)
            {
                RefreshData();
                initialised = true;
            }
        }

        private void OnRefreshCommand(object actionObject)
        {
            RefreshData(true);
        }

        private void RefreshData(bool forceRefresh = false)
        {
            IncrementRunningOperationCount();
            apiModel.GetPopularMedia(forceRefresh, this, FeedLoaded);
        }

        private void FeedLoaded(ItemListResponse response, Exception e)
        {
            // An exception, a missing reply, or a reply whose IsValid is false shows the failure
            // message and leaves the current FeedItems unchanged.
            if (e != null || response == null || !response.IsValid)
            {
                // server error
                Logging.Logger.Error("Server error not handled");
                ShowMessageControl(MessageDisplayType.Message, DisplayMessages.FeedLoadFailed);
            }
            else
            {
                UiOperations.InvokeActionOnUiThread(() =>
                    {
                        FeedItems = new ObservableCollection<FeedItemViewModel>();
                        foreach (FeedItem feedItem in response.Items)
                        {
                            FeedItems.Add(new FeedItemViewModel(apiModel, feedItem, false));
                            // The check comes after the Add, so the list stops at exactly 15. A
                            // reply with 20 items keeps items 1 to 15, and one with 3 items keeps
                            // all 3.
                            if (FeedItems.Count >= 15)
                            {
                                break;
                            }
                        }
                    });
            }

            DecrementRunningOperationCount();
        }

        private void NavigateToSearchAction(object obj)
        {
            UiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/searchpage.xaml"));
        }
    }
}
