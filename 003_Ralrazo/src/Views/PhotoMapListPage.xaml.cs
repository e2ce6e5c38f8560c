/*
 * Lists the photos of the map clusters handed over at navigation in a grid. In edit mode,
 * deselecting photos marks them for geotag removal. The first arrival builds the view model from
 * the navigation dictionary. Later arrivals only drop media that was deleted elsewhere. In edit
 * mode the Done button works out which photos were unselected, asks for confirmation, and passes
 * them to the view model.
 */
using Ralrazo.Controls;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Ralrazo.NewCore.Utilities;
using Ralrazo.Localization;
using Ralrazo.Utilities;
using Ralrazo.ViewModels;

namespace Ralrazo.Views
{
    public partial class PhotoMapListPage : RalrazoPage
    {
        public PhotoMapListPage()
            : base(true)
        {
            this.InitializeComponent();
        }

        private bool isEditing = false;

        public PhotoMapListViewModel GetViewModel()
        {
            return this.ViewModel as PhotoMapListViewModel;
        }

        protected override void OnPageNavigated(NavigationEventArgs e, object param)
        {
            if (this.ViewModel == null)
            {
                List<Cluster> clusters = null;
                if (param is Dictionary<string, object>)
                {
                    var dict = param as Dictionary<string, object>;
                    clusters = dict[PhotosMapPage.Clusters] as List<Cluster>;
                    if (clusters == null)
                    {
                        // Returning early here, or on a missing Edit key below, leaves ViewModel
                        // null, so the next arrival tries the setup again. A param that is not a
                        // dictionary leads to a view model built with null clusters and isEditing
                        // false.
                        return;
                    }

                    if (!dict.ContainsKey(PhotosMapPage.Edit))
                    {
                        return;
                    }
                    this.isEditing = (bool)dict[PhotosMapPage.Edit];
                }

                this.ViewModel = new PhotoMapListViewModel(this, App.ApiModel, clusters, isEditing);
                // In edit mode every photo starts selected, so only the ones the user deselects
                // count as removals.
                if (PhotoGrid.ItemsSource != null && isEditing)
                    foreach (var item in PhotoGrid.ItemsSource)
                        PhotoGrid.SelectedItems.Add(item);
            }
            else
            {
                this.GetViewModel().RemoveDeletedMedia();
            }
            // This runs on every arrival in edit mode. The Clear in AddEditingAppBarItems keeps
            // Done from being added twice.
            if (isEditing)
            {
                this.AddEditingAppBarItems();
            }
        }

        private void AddEditingAppBarItems()
        {
            this.ApplicationBar.Buttons.Clear();

            var appBarButton = CreateApplicationBarIconButton(StringLibrary.AppBar_Done, MultiResImageChooserUri.CheckUri);
            appBarButton.Click += this.SaveButtonOnClick;
            this.ApplicationBar.Buttons.Add(appBarButton);
        }

        private void SaveButtonOnClick(object sender, System.EventArgs e)
        {
            // The photos to remove are all grid items minus the selected ones. With 5 items and 3
            // still selected, 2 remain, and the plural message is formatted with 2.
            var toRemove = new List<PhotoListItemViewModel>();
            foreach (var element in PhotoGrid.ItemsSource)
            {
                var item = element as PhotoListItemViewModel;
                toRemove.Add(item);
            }

            foreach (var element in PhotoGrid.SelectedItems)
            {
                var item = element as PhotoListItemViewModel;
                toRemove.Remove(item);
            }

            // If nothing was deselected there is nothing to confirm, so the page just goes back.
            if (toRemove.Count == 0)
            {
                this.GoBack();
                return;
            }

            var result = false;
            if (toRemove.Count == 1)
            {
                result = this.ShowMessageWithButtons(StringLibrary.PhotoMap_RemoveGeotag_Body, StringLibrary.PhotoMap_RemoveGeotag_Title, MessageBoxButton.OKCancel);
            }
            else
            {
                result = this.ShowMessageWithButtons(string.Format(StringLibrary.PhotoMap_RemoveGeotags_Body, toRemove.Count), string.Format(StringLibrary.PhotoMap_RemoveGeotags_Title, toRemove.Count), MessageBoxButton.OKCancel);
            }

            // On Cancel nothing changes and the page stays open. On OK the removal goes to the
            // view model, and this handler does not navigate away.
            if (result)
            {
                this.GetViewModel().RemoveMedia(toRemove);
            }
        }
    }
}
