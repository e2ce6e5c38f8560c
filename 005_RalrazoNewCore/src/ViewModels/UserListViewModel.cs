/*
 * Lists the users who liked one media item. Refresh empties the list and asks the model for the
 * likers of mediaId; LikersLoaded then fills Users on the UI thread or, on failure, sets
 * UsersNotFound and shows a message.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Ralrazo.NewCore.Contracts.DTOs;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Logging;

namespace Ralrazo.NewCore.ViewModels
{
    public class UserListViewModel : ViewModelBase
    {
        private readonly IRalrazoModel apiModel;

        private readonly string mediaId;

        private readonly ICommand backCommand;

        private bool usersNotFound;

        public UserListViewModel(IUiOperations uiOperations, IRalrazoModel apiModel, string mediaId ) : base()
        {
            UsersNotFound = false;
            Users = new ObservableCollection<User>();
            this.apiModel = apiModel;
            backCommand = new DelegateCommand(GoBackAction);
            this.mediaId = mediaId;
        }

        public ObservableCollection<User> Users { get; set; }
        public bool UsersNotFound
        {
            get { return usersNotFound; }
            set { SetProperty(ref usersNotFound, value); }
        }

        public ICommand GoBackCommand
        {
            get { return backCommand; }
        }

        public void Refresh()
        {
            UsersNotFound = false;
            Users.Clear();
            // The list stays empty until LikersLoaded runs; UsersNotFound is reset so an earlier
            // failure no longer shows.
            apiModel.GetLikesForMedia(mediaId, this, LikersLoaded);
        }

        private void LikersLoaded(LikersResponse response, Exception e)
        {
            // Without UI operations, the result is dropped.
            if (UiOperations == null)
            {
                return;
            }
            UiOperations.InvokeActionOnUiThread(() =>
            {
                if (e == null && response != null && response.IsValid)
                {
                    UsersNotFound = false;
                    // The list is cleared again before filling, so it matches only this response.
                    Users.Clear();
                    foreach (User u in response.Users)
                    {
                        Users.Add(u);
                    }
                }
                else
                {
                    Logger.Error("Server error not handled");
                    UsersNotFound = true;
                    ShowMessageControl(MessageDisplayType.Message, DisplayMessages.FollowingLoadUsersFailed);
                }
            });
        }

        private void GoBackAction(object obj)
        {
            UiOperations.GoBack();
        }
    }
}
