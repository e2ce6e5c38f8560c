/*
 * Looks up an account from the text the user typed and opens the password-reset page.
 * FindUserCommand runs FindUserAction, which passes the bound Query to the model's LookupUser
 * through ExecuteModelAction. A successful reply leads to navigation, and a failed one logs and
 * shows the no-results message instead.
 */
using System.Windows.Input;

using Ralrazo.NewCore.Contracts.DTOs;
using Ralrazo.NewCore.Contracts.Responses;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Logging;
using Ralrazo.NewCore.Navigation;
using Ralrazo.NewCore.Utilities;

namespace Ralrazo.NewCore.ViewModels
{
    public class FindAccountViewModel : ViewModelBase
    {
        #region Private Fields
        private readonly IRalrazoModel apiModel;

        private readonly ICommand findUserCommand;
        private string query;
        #endregion

        #region Ctors

        public FindAccountViewModel(IUiOperations uiOperations, IRalrazoModel apiModel)
        {
            this.apiModel = apiModel;

            findUserCommand = new DelegateCommand(FindUserAction);
        }
        #endregion

        #region Public Properties
        public ICommand FindUserCommand
        {
            get { return findUserCommand; }
        }

        public string Query
        {
            get { return query; }
            // Query is read when the command runs, not when it is bound, so the lookup always uses
            // the latest text pushed through this setter.
            set { SetProperty(ref query, value); }
        }
        #endregion

        #region Private Methods

        private void FindUserAction(object obj)
        {
            ExecuteModelAction<LookupUserResponse>(
                response => apiModel.LookupUser(Query, response), 
                response =>
                    {
                        // Both outcomes open the same reset page and differ only in the navigation
                        // argument: the returned user object when one came back, otherwise the raw
                        // query string.
                        if (response.User != null)
                            UiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/profileresetpasswordpage.xaml"), response.User);
                        else
                            UiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/profileresetpasswordpage.xaml"), Query);
                    }, 
                (response, exception) =>
                    {
                        // The failure path does not navigate; the user stays on this page with the
                        // no-results message.
                        Logger.Error("Server error not handled");
                        ShowMessageControl(MessageDisplayType.Error, DisplayMessages.ResetPasswordNoResults);
                        return true;
                    });
        }
        #endregion
    }
}
