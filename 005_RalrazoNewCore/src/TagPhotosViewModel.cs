/*
 * Shows the photos for one tag, each wrapped in its own single-item FeedItemGroup. The constructor
 * sets the title and the media count, asking the model for the count only when a negative count is
 * passed. Loading starts when Initialise runs RetryAction: it clears the feed, replaces the tag
 * loader, and executes it on a background task. MapPhotos receives each response, adds unseen
 * items on the UI thread, and records whether more pages exist. LoadNextFeedPage reuses the same
 * loader for later pages.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Ralrazo.NewCore.API;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Logging;
using Ralrazo.NewCore.ViewModels;

namespace Ralrazo.NewCore
{
	public class TagPhotosViewModel : ViewModelBase
	{
		private readonly IRalrazoModel apiModel;
		private IQuery<ItemListResponse> tagMediaLoader;
		private bool allFeedItemsLoaded;
		private ObservableCollection<FeedItemGroup<FeedItemViewModel>> feedItems;
		private bool isListViewShowing;
		private bool isGridViewShowing = true;
		private string tag;
		private int mediaCount;
		private string tagTitle;

		public TagPhotosViewModel(IUiOperations uiOperations, IRalrazoModel apiModel, string passedTag, int tagCount)
		{
			this.apiModel = apiModel;
			// Title is the upper-cased tag after a hash, e.g. "sunset" gives "#SUNSET"; a null
			// passedTag throws here.
			TagTitle = "#" + passedTag.ToUpper();
			tag = passedTag;
			this.RetryCommand = new DelegateCommand (this.RetryAction);

			// Zero is a valid known count; only negative values trigger the server lookup,
			// answered in CountReturned.
			if (tagCount >= 0){
				mediaCount = tagCount;
			}
			else{
				this.apiModel.GetTagCountGivenTagName (passedTag, this, this.CountReturned);
			}
		}

        public void Initialise()
        {
            RetryAction(null);
        }

	    public ObservableCollection<FeedItemGroup<FeedItemViewModel>> FeedItems {
			get {
				return this.feedItems;
			}
			internal set {
				this.SetProperty (ref this.feedItems, value, "FeedItems");
			}
		}

		public bool AllFeedItemsLoaded {
			get {
				return this.allFeedItemsLoaded;
			}
			set {
				this.SetProperty (ref this.allFeedItemsLoaded, value, "AllFeedItemsLoaded");
			}
		}

		public string TagTitle {
			get {
				return this.tagTitle;
			}
			set {
				this.SetProperty (ref this.tagTitle, value, "TagTitle");
			}
		}

		public int MediaCount {
			get {
				return this.mediaCount;
			}
			set {
				this.SetProperty (ref this.mediaCount, value, "MediaCount");
			}
		}

		public bool IsListViewShowing {
			get {
				return this.isListViewShowing;
			}
			set {
				this.SetProperty (ref this.isListViewShowing, value, "IsListViewShowing");
			}
		}

		public bool IsGridViewShowing {
			get {
				return this.isGridViewShowing;
			}
			set {
				this.SetProperty (ref this.isGridViewShowing, value, "IsGridViewShowing");
			}
		}

		public void LoadNextFeedPage (bool force = false)
		{
			if (this.UiOperations == null) {
				return;
			}

			// Force skips every check. Otherwise a page loads only when more remain, nothing is
			// loading, a loader exists, and either the last load did not fail or the network is
			// available.
			if (force || (!this.AllFeedItemsLoaded && !IsLoading && tagMediaLoader != null && (!FeedLoadingFailed || UiOperations.NetworkAvailable))) {
				UiOperations.FeedLoadingStarted(MainPageFeeds.None);
				System.Threading.Tasks.Task.Run(() =>
					this.tagMediaLoader.Execute(this, this.MapPhotos, CacheAndCallbackBehaviour.CallWhenDifferent));
			}
		}

		private void CountReturned (TagInfoResponse response, Exception e)
		{
			// Only a valid, error-free response updates MediaCount; otherwise the constructor's
			// value is kept.
			if (e == null && response != null && response.IsValid){
				UiOperations.InvokeActionOnUiThread (() => {
					MediaCount = response.MediaCount;
				});
			}
			else{
				Logger.Error ("Server error not handled");
			}
		}

		private void ClearFeed()
		{
			UiOperations.InvokeActionOnUiThread (() => { this.FeedItems = new ObservableCollection<FeedItemGroup<FeedItemViewModel>>(); });
		}

		private void RetryAction (object obj)
		{
			if (this.UiOperations == null) {
				return;
			}

			ClearFeed ();

			// The previous loader is deactivated before a new one for the same tag replaces it.
			if (tagMediaLoader != null) {
				tagMediaLoader.Deactivate();
			}
			tagMediaLoader = apiModel.GetTagFeed (tag);
			UiOperations.FeedLoadingStarted(MainPageFeeds.None);
			System.Threading.Tasks.Task.Run(() => tagMediaLoader.Execute(this, MapPhotos, CacheAndCallbackBehaviour.CallWhenDifferent));
		}

		private void MapPhotos (ItemListResponse response, Exception e)
		{
			if (UiOperations == null) {
				return;
			}

			UiOperations.FeedLoadingFinished(MainPageFeeds.None);

			// Loading is reported finished before validation, so failures also end the loading
			// indicator before the message is shown.
			if (e != null || response == null || !response.IsValid) {
				Logger.Error("Server error not handled");
				ShowMessageControl(MessageDisplayType.Message, DisplayMessages.FeedLoadFailed);
				return;
			}

			UiOperations.InvokeActionOnUiThread (() => {

				foreach (var item in response.Items) {
					// Skips any item whose Id is already the first item of an existing group, so
					// repeated deliveries do not add duplicates.
					if (!feedItems.Any(i => i.FirstItem.Item.Id.Equals(item.Id))) {
						FeedItemViewModel fivm = new FeedItemViewModel (apiModel, item
                            , false
						);

						var group = new FeedItemGroup<FeedItemViewModel> (fivm.MediaId);
						group.Add (fivm);
						this.feedItems.Add (@group);
					}
				}
				// Once the server reports no more pages, LoadNextFeedPage stops loading unless
				// forced.
				AllFeedItemsLoaded = !response.MoreAvailable;
			});
		}

		/// <summary>
		/// Re-runs SetComments on the first item of each group.
		/// </summary>
		public void ResetComments()
		{
			if (feedItems.Count > 0){
				foreach (var item in this.feedItems){
					item.FirstItem.SetComments ();
				}
			}
		}
	}
}
