/*
 * Hosts a web browser step for validating the user with a captcha, set up from a navigation
 * parameter holding a string and a callback that takes a bool. On first arrival without a
 * parameter, the page goes home instead. Browser navigations whose URI contains "PostCaptcha" are
 * handed to the view model, and backing out before the captcha passes reports cancellation.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using Ralrazo.NewCore.ViewModels;
using Microsoft.Phone.Controls;
using Ralrazo.Helpers;
using Ralrazo.Navigation;
using Ralrazo.NewCore;

namespace Ralrazo.Views
{
    public partial class ValidateUserPage
    {

        // Constructor
        public ValidateUserPage() : base(true)
        {
            InitializeComponent();
        }

        protected override void OnPageNavigated(NavigationEventArgs e, object param)
        {
            LocalStorageHelper localStorageHelper = new LocalStorageHelper();

            if(this.ViewModel == null && param == null)
            {
                GoToHome(false);
                return;
            }


            if (this.ViewModel == null)
            {
                this.ViewModel = new ValidateUserViewModel(this, App.ApiModel, localStorageHelper);

                // The parameter must be a Tuple<string, Action<bool>>, since any other type throws
                // on this cast; the stored parameter is then cleared so it is not reused.
                var args = (Tuple<string, Action<bool>>)param;
                ((ValidateUserViewModel)(this.ViewModel)).Initialise(args.Item1, args.Item2);

                NavigationExtension.UpdateParam(null);
            }
        }

        private void ValidateUserWebBrowser_Navigating(object sender, NavigatingEventArgs e)
        {
            // The view model receives the full URI of the intercepted navigation.
            if (e.Uri.ToString().Contains("PostCaptcha"))
                (this.ViewModel as ValidateUserViewModel).PostCaptcha(e.Uri);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            if (e.NavigationMode == NavigationMode.Back)
            {
                var vm = ViewModel as ValidateUserViewModel;
                if (vm != null && !vm.CaptchaPassed)
                    vm.Canceled();
            }
        }
    }
}
