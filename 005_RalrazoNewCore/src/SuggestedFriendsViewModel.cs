/*
 * Loads suggested friends from the model, asks in one batched call how the signed-in user relates
 * to every suggested user, and fills FeedItems with one entry per distinct user. The constructor
 * calls Refresh at once. Refresh passes the grouped response to MapFollowersFollowersMany, which
 * flattens it and hands it to GetRelationshipToUsers. That method builds the whole list off the UI
 * thread and then adds it on the UI thread. IsLoading is set when Refresh starts and cleared
 * either after the items are added or in any error handler. UserNameCommand opens a profile page
 * unless IsRegisterPage is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Logging;
using Ralrazo.NewCore.Navigation;
using Ralrazo.NewCore.ViewModels;

namespace Ralrazo.NewCore
{
	public class SuggestedFriendsViewModel : ViewModelBase
	{
		private readonly IRalrazoModel apiModel;
		private readonly DelegateCommand usernameCommand;
		private readonly IJsonHelper jsonHelper;

		public SuggestedFriendsViewModel (IUiOperations uiOperations, IRalrazoModel apiModel, IJsonHelper jsonHelper)
		{
			this.apiModel = apiModel;
			this.jsonHelper = jsonHelper;
			FeedItems = new ObservableCollection<SuggestedFriendItemViewModel> ();
			this.usernameCommand = new DelegateCommand (this.UserNameAction);
			InitialLoad = true;
			// Loading starts during construction, so callers get a view model that is already
			// fetching.
			Refresh ();
		}

		public ObservableCollection<SuggestedFriendItemViewModel> FeedItems { get; internal set; }

		public bool IsRegisterPage { get; set; }
	
		public ICommand UserNameCommand {
			get {
				return this.usernameCommand;
			}
		}

		/// <summary>
		/// Success clears InitialLoad on the UI thread before mapping; IsLoading stays true until
		/// the relationship lookup finishes or fails.
		/// </summary>
		public void Refresh ()
		{
			this.IsLoading = true;

			this.ExecuteModelAction<SuggestedFriendResponse> (response => {
				this.apiModel.GetSuggestedFriends (response);
			}, response => {
				UiOperations.InvokeActionOnUiThread (() => { this.InitialLoad = false; });
				this.MapFollowersFollowersMany (response);
			}, (response, exception) => {
				Logger.Error ("Server error not handled");
				this.IsLoading = false;
				return true;
			});
		}
					
		private void MapFollowersFollowing (SuggestedFriendResponse response)
		{
			UiOperations.InvokeActionOnUiThread (() => this.FeedItems.Clear ());

			foreach (var suggestedFriendGroup in response.Groups) {
				foreach (var suggestedFriendItem in suggestedFriendGroup.Items) {
					this.GetRelationshipToUser (suggestedFriendItem);
				}
			}
		}

		/// <summary>
		/// Flattens every item of every group into two parallel lists in the same order: the items
		/// and their user keys. A user listed in two groups appears twice here; duplicates are
		/// dropped later.
		/// </summary>
		private void MapFollowersFollowersMany (SuggestedFriendResponse response)
		{
			UiOperations.InvokeActionOnUiThread (() => this.FeedItems.Clear ());

			List<SuggestedFriendItem> userList = new List<SuggestedFriendItem> ();
			List<long> userIdList = new List<long> ();
			foreach (var suggestedFriendGroup in response.Groups) {
				foreach (var suggestedFriendItem in suggestedFriendGroup.Items) {
					userList.Add (suggestedFriendItem);
					userIdList.Add (suggestedFriendItem.User.Key);
				}
			}

			this.GetRelationshipToUsers (userList, userIdList);
		}

		private void GetRelationshipToUsers (List<SuggestedFriendItem> userList, List<long> userIdList)
		{
			this.ExecuteModelAction (response => {
				this.apiModel.GetRelationshipToUserMany (userIdList.ToArray (), this, response);
			}, response => {
				List<SuggestedFriendItemViewModel> suggestedFriendItemViewModelList = new List<SuggestedFriendItemViewModel> ();

				FriendshipManyResponse friendshipMany = this.jsonHelper.GetFriendships (response);

				foreach (var item in userList) {
					// True only when the item is the signed-in user; a null current user gives
					// false rather than a null dereference.
					bool current = this.apiModel.GetCurrentUserInfo (false) != null && item.User.Key == this.apiModel.GetCurrentUserInfo (false).Key;
					bool following = false;
					bool requested = false;

					// Statuses are matched by comparing the status UserId string with the key's
					// decimal text, e.g. key 42 matches "42". With no match, following and
					// requested stay false.
					FriendshipMany fm = friendshipMany.FriendshipStatuses.FirstOrDefault (i => i.UserId.Equals (item.User.Key.ToString ()));
					if (fm != null) {
						following = fm.FriendshipStatus.Following;
						requested = fm.FriendshipStatus.OutgoingRequest;
					}

					// Skips users already in the new list, so a user found in two groups is added
					// only once.
					if (!suggestedFriendItemViewModelList.Any (i => i.User.User.Key.Equals (item.User.Key))) {
						UserItemViewModel ui =
							new UserItemViewModel (item.User, following, requested, current, this.apiModel);
						// Caps thumbnails at three and never asks GetRange for more than exist.
						// For example, 5 URLs keep the first 3, and 2 URLs keep both.
						int count = Math.Min (3, item.ThumbnailUrls.Count);
						suggestedFriendItemViewModelList.Add (new SuggestedFriendItemViewModel (item.Caption,
							item.ThumbnailUrls.GetRange (0, count),
							ui));
					}
				}

				// The finished list is added in one UI-thread action, and IsLoading is cleared
				// only after the adds.
				UiOperations.InvokeActionOnUiThread (() => {
					foreach (SuggestedFriendItemViewModel suggestedFriendItemViewModel in suggestedFriendItemViewModelList)
					{
						this.FeedItems.Add(suggestedFriendItemViewModel);
					}
					this.IsLoading = false;
				});
			}, (response, exception) => {
				this.IsLoading = false;
				Logger.Error ("Server error not handled");
				return true;
			});
		}

		/// <summary>
		/// Per-user variant: one relationship request per item, each adding its entry on the UI
		/// thread. The duplicate check there runs against the live FeedItems.
		/// </summary>
		private void GetRelationshipToUser (SuggestedFriendItem item)
		{
			this.ExecuteModelAction<Friendship> (response => {
				this.apiModel.GetRelationshipToUser (item.User.Key, this, response);
			}, response => {
				bool current = this.apiModel.GetCurrentUserInfo(false) != null && item.User.Key == this.apiModel.GetCurrentUserInfo(false).Key;
				bool following = false;
				bool requested = false;
				following = response.Following;
				requested = response.OutgoingRequest;

				UiOperations.InvokeActionOnUiThread (
					() =>
					{
						if (this.FeedItems.Where(i => i.User.User.Key.Equals(item.User.Key)).Count() == 0) 
						{
							UserItemViewModel ui =
								new UserItemViewModel(item.User, following, requested, current, this.apiModel);
							int count = Math.Min(3, item.ThumbnailUrls.Count);
							this.FeedItems.Add(new SuggestedFriendItemViewModel(item.Caption,
								item.ThumbnailUrls.GetRange(0, count), ui));
						}
						this.IsLoading = false;
					});
			}, (response, exception) => {
				this.IsLoading = false;
				Logger.Error ("Server error not handled");
				return true;
			});
		}

		/// <summary>
		/// The command parameter is passed through unchanged as the navigation argument to the
		/// profile page.
		/// </summary>
		private void UserNameAction (object username)
		{
			if (!this.IsRegisterPage) {
				UiOperations.NavigateTo (NavigationUtility.GetNavigationUri ("/views/profilepage.xaml"), username);
			}
		}
	}
}
