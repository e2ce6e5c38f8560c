/*
 * Backs the settings screen. It exposes a debug flag that raises change notification, an initially
 * empty list of support items, a pass-through to the shared SettingsModel's original-photo
 * setting, and a logout command. Logout asks the server to end the session through the base
 * class's ExecuteModelAction. It then clears the local login state and returns to the welcome
 * page. With no authenticated user, it skips the server call and goes straight to the welcome
 * page.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Ralrazo.NewCore.Contracts.Responses;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Navigation;
using Ralrazo.NewCore.Utilities;
using Ralrazo.NewCore.Logging;

namespace Ralrazo.NewCore.ViewModels
{
    public class SettingsViewModel : ViewModelBase
    {
        private readonly IRalrazoModel apiModel;

        private bool debugRelease;
        public ObservableCollection<string> SupportItems { get; set; }

        public SettingsViewModel(IUiOperations uiOperations, IRalrazoModel apiModel)
        {
            this.apiModel = apiModel;
            LogoutCommand = new DelegateCommand(Logout);
            SupportItems = new ObservableCollection<string> { };
            DebugRelease = false;
        }
        public bool DebugRelease
        {
            get
            {
                return debugRelease;
            }
            set
            {
                debugRelease = value;
                OnPropertyChanged("DebugRelease");
            }
        }
        public ICommand LogoutCommand { get; private set; }
        public bool SaveOriginalPhotos
        {
            get
            {
                // This reads and writes SettingsModel.Instance, so a SettingsModel must already
                // have been constructed. The model's setter also persists the new value to local
                // storage.
                return SettingsModel.Instance.SaveOriginalPhotos;
            }
            set
            {
                SettingsModel.Instance.SaveOriginalPhotos = value;
            }
        }

        private void Logout(object ob)
        {
            // clear data only if logged in, and logged back in
            if (!apiModel.IsAuthenticated)
            {
                Logger.Error("logging out found there was no user logged in");
                UiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/welcomepage.xaml"));
                return;
            }

            // The success callback does nothing, and the error callback returns true without
            // further handling.
            ExecuteModelAction<ResponseBase>(response => 
                {
                    this.apiModel.Logout(response);
                },
                response =>
                {
                    return;
                }, (response, exception) =>
                {
                    // if one log out call throws an exception, just report it and move 
                    //  to the welcome page anyways
                    return true;
                });
            // The local logout and the navigation run once the ExecuteModelAction call returns,
            // whatever the server outcome.
            this.apiModel.LogoutLocally();

            UiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/welcomepage.xaml"));
        }
    }
}
