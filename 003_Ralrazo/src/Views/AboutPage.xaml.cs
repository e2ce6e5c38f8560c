/*
 * Shows the About page, where choosing the first entry of its list opens the libraries page. The
 * page creates its view model on first navigation and keeps it for later visits.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;

using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;
using Ralrazo.ViewModels;

namespace Ralrazo.Views
{
    public partial class AboutPage : RalrazoPage
    {
        public AboutPage()
            : base(true)
        {
            InitializeComponent();           
        }        

        private void AboutListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox listBox = sender as ListBox;

            if (listBox == null)
                return;

            int selectedIndex = listBox.SelectedIndex;

            // Only the first entry navigates; selecting any other index does nothing and leaves
            // that selection in place.
            if (selectedIndex != 0)
                return;

            NavigateTo(NavigationUtility.GetNavigationUri("/views/LibrariesPage.xaml"));

            // Clearing the selection after navigating means a later tap on the same first entry
            // raises SelectionChanged again.
            listBox.SelectedIndex = -1;
        }

        private static void LaunchBrowser(string uri)
        {
            WebBrowserTask webBrowserTask = new WebBrowserTask
            {
                Uri = new Uri(uri)
            };

            webBrowserTask.Show();
        }

        protected override void OnPageNavigated(System.Windows.Navigation.NavigationEventArgs e, object param)
        {
            // The view model is created only when none exists yet, so returning to the page keeps
            // the same instance.
            if (this.ViewModel == null)
            {
                this.ViewModel = new AboutViewModel();
            }
        }
    }
}
