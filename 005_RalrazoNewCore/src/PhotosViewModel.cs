/*
 * Shows one photo as a single-item FeedItemGroup, either built at once from a FeedItem or fetched
 * by media id through Refresh. Refresh counts a running operation and calls GetMediaByMediaId.
 * FeedItemLoaded lowers the count, then on the UI thread either flags failure or wraps the first
 * returned item and raises FeedItemFetched. When the shown photo is deleted, the page navigates
 * back.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.ViewModels;

namespace Ralrazo.NewCore
{
    public class PhotosViewModel : ViewModelBase
    {
        private readonly IRalrazoModel apiModel;
        /// <summary>
        /// Set by both constructors, so Refresh can reload the same media either way.
        /// </summary>
        private readonly string mediaId;
        private readonly ICommand refreshCommand;
        private FeedItemGroup<FeedItemViewModel> feedItem;
        private bool mediaLoadFailed;
        private bool validFeedItem;

        #region Constructors

        // Used for direct link
        public PhotosViewModel(IUiOperations uiOperations, IRalrazoModel apiModel, string mediaId)
        {
            // Nothing is loaded here; FeedItem stays null until a Refresh succeeds.
            validFeedItem = true;

            this.apiModel = apiModel;
            this.mediaId = mediaId;

            feedItem = null;
            refreshCommand = new DelegateCommand(Refresh);
        }

        // Used only when coming from profile page!
        public PhotosViewModel(IUiOperations uiOperations, IRalrazoModel apiModel, FeedItem vm)
        {
            validFeedItem = true;

            this.apiModel = apiModel;

            var feedItemViewModel = new FeedItemViewModel(this.apiModel, vm);
            feedItemViewModel.PhotoDeleted += PhotoDeleted;
            FeedItem = new FeedItemGroup<FeedItemViewModel>(string.Empty) { feedItemViewModel };
            mediaId = vm.Id;

            refreshCommand = new DelegateCommand(Refresh);
        }

        #endregion

        public bool IsValidItem
        {
            get { return validFeedItem; }
            private set { SetProperty(ref validFeedItem, value); }
        }

        public FeedItemGroup<FeedItemViewModel> FeedItem
        {
            get { return feedItem; }
            set { SetProperty(ref feedItem, value); }
        }

        public ICommand RefreshCommand
        {
            get { return refreshCommand; }
        }

        public bool MediaLoadFailed
        {
            get { return mediaLoadFailed; }
            private set { SetProperty(ref mediaLoadFailed, value); }
        }

        /// <summary>
        /// Without a network only the failure message is shown and no request is made.
        /// </summary>
        public void Refresh(object actionObject)
        {
            // Ignore for test project (where UiOperations is null)
            if (UiOperations == null)
            {
                return;
            }

            if (UiOperations.NetworkAvailable)
            {
                // Matched by the decrement at the start of FeedItemLoaded, which runs on success
                // and failure alike.
                IncrementRunningOperationCount();
                apiModel.GetMediaByMediaId(mediaId, FeedItemLoaded);
            }
            else
            {
                this.ShowMessageControl(MessageDisplayType.Message, DisplayMessages.FeedLoadFailed);
            }
        }

        private void FeedItemLoaded(ItemListResponse response, Exception exception)
        {
            // Decremented before the UiOperations check so the count stays balanced even when the
            // callback returns early.
            DecrementRunningOperationCount();
            if (UiOperations == null)
            {
                return;
            }

            UiOperations.InvokeActionOnUiThread(
                () =>
                    {
                        // An exception, a null or invalid response, or zero results all count as
                        // failure; for example, ResultCount 0 sets MediaLoadFailed and leaves
                        // FeedItem unchanged.
                        if (exception != null || response == null || !response.IsValid || response.ResultCount == 0)
                        {
                            MediaLoadFailed = true;
                            this.ShowMessageControl(MessageDisplayType.Message, DisplayMessages.FeedLoadFailed);
                            return;
                        }

                        MediaLoadFailed = false;
                        // Only the first returned item is used.
                        var feedItemViewModel = new FeedItemViewModel(apiModel, response.Items[0]);
                        feedItemViewModel.PhotoDeleted += PhotoDeleted;
                        FeedItem = new FeedItemGroup<FeedItemViewModel>(string.Empty)
                                       {feedItemViewModel};

                        // Raised after FeedItem has been replaced, inside the same UI-thread
                        // action.
                        if (FeedItemFetched != null)
                        {
                            FeedItemFetched(this, EventArgs.Empty);
                        }
                    });
        }

        private void PhotoDeleted(object sender, EventArgs e)
        {
            if (UiOperations == null)
            {
                return;
            }

            // Navigates back only when the deleted item is the one being shown; any other sender
            // is just logged.
            if (sender is FeedItemViewModel && FeedItem.Any() && FeedItem[0].Equals(sender as FeedItemViewModel))
            {
                UiOperations.InvokeActionOnUiThread(() => UiOperations.GoBack());
            }
            else
            {
                Ralrazo.NewCore.Logging.Logger.Warning("Sender item doesn't match feed item", "PhotoDeleted");
            }
        }

        public event EventHandler FeedItemFetched;
    }
}
