/*
 * Lets the user pick an image from the device gallery or the camera and hands it to the
 * scale-and-crop page. The constructor creates a GalleryViewModel, an image storage service that
 * removes leftover temporary images, and a camera task. Choosing an album in the ListPicker fills
 * the LongListSelector. The chosen picture is kept in selectedItem and shown through the
 * "Selected"/"Normal" visual states, which are applied again when containers are realized. Four
 * paths save the image through SetTempImage and navigate with the returned string: the Done
 * button, a tap on the already-selected item, a double tap, and a successful camera capture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using System.Windows.Navigation;
using Windows.Storage;
using Ralrazo.ViewModels;
using Ralrazo.Models;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;
using Ralrazo.Localization;
using System.Windows.Controls;
using Ralrazo.Common;
using Ralrazo.Utilities;
using Ralrazo.NewCore.Logging;
using System.Windows.Media;

namespace Ralrazo.Views
{
    public partial class CustomGalleryPicker : RalrazoPage
    {
        #region Member variables

        /// <summary>
        /// The item last marked Selected. Containers realized later compare against it so the
        /// visual state survives scrolling.
        /// </summary>
        private PictureItem selectedItem;
        #endregion

        private IImageStorageService service;
        private CameraCaptureTask cameraCaptureTask;

        public CustomGalleryPicker() : base(true)
        {
            this.InitializeComponent();

            this.ViewModel = new GalleryViewModel();
            (this.ViewModel as GalleryViewModel).Initialize();
            this.service = new IsolatedStorageImageService();
            // Temporary images left over from earlier visits are removed before any new one is
            // saved.
            this.service.RemoveTempImages();

            this.cameraCaptureTask = new CameraCaptureTask();
            // The Completed handler is attached once, here in the constructor.
            this.cameraCaptureTask.Completed += cameraCaptureTask_Completed;
        }

        protected override void CreateApplicationBarItems()
        {
            // The bar starts minimized with its menu disabled and holds two buttons: camera and
            // done.
            this.ApplicationBar = new ApplicationBar
            {
                Mode = ApplicationBarMode.Minimized,
                Opacity = Constants.ApplicationBarOpacity,
                IsVisible = true,
                IsMenuEnabled = false,
                BackgroundColor = Constants.ApplicationBarBackgroundColor,
                ForegroundColor = Colors.White   
            };

            var cameraButton = CreateApplicationBarIconButton(
                StringLibrary.AppBar_Camera,
                new Uri("/Assets/feature.camera.png", UriKind.Relative));

            var checkButton = CreateApplicationBarIconButton(
                StringLibrary.AppBar_Done,
                MultiResImageChooserUri.CheckUri);

            cameraButton.Click += cameraButton_Click;
            checkButton.Click += checkButton_Click;

            this.ApplicationBar.Buttons.Add(cameraButton);
            this.ApplicationBar.Buttons.Add(checkButton);
        }

        private void checkButton_Click(object sender, System.EventArgs e)
        {
            // Uses the selector's SelectedItem rather than selectedItem. With nothing selected, it
            // shows a prompt and does not navigate.
            var item = this.PictureLongListSelector.SelectedItem as PictureItem;

            if (item != null)
            {
                this.NavigateTo(
                NavigationUtility.GetNavigationUri("/views/scaleandcroppage.xaml"),
                this.SaveImage(item.Picture.GetImage()));
            }
            else
            {
                MessageBox.Show(StringLibrary.GalleryPicker_Message_SelectImage);
            }
        }

        private void cameraButton_Click(object sender, System.EventArgs e)
        {
            this.cameraCaptureTask.Show();
        }

        void cameraCaptureTask_Completed(object sender, PhotoResult e)
        {
            // Captures that were cancelled or failed are ignored. On success, the save and
            // navigation are queued on the page's dispatcher.
            if (e.TaskResult == TaskResult.OK)
            {
                this.Dispatcher.BeginInvoke(() => this.NavigateTo(
                      NavigationUtility.GetNavigationUri("/views/scaleandcroppage.xaml"),
                      this.SaveImage(e.ChosenPhoto)));
            }
        }
        protected override void OnPageNavigated(NavigationEventArgs e, object param)
        {

        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Temporary images are cleared only when leaving by Back. Forward navigation to the
            // crop page keeps the saved image that was passed as its parameter.
            if (e.NavigationMode == NavigationMode.Back)
            {
                this.service.RemoveTempImages();
            }
        }

        private void CustomGalleryPicker_OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        private void ListPicker_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listPicker = sender as ListPicker;

            // A SelectedIndex of -1 means no album is chosen, and the current list is left
            // unchanged.
            if (listPicker != null && listPicker.SelectedIndex > -1)
            {
                this.PictureLongListSelector.ItemsSource = (this.ViewModel as GalleryViewModel).GetImageListAt(listPicker.SelectedIndex);
            }
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // A second entry point to the same camera task as the application bar button.
            this.cameraCaptureTask.Show();
        }

        private void PictureLongListSelector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var items = new List<UserControl>();
            // Collects every UserControl in the selector's visual tree. Items without a container
            // are handled later in PictureLongListSelector_OnItemRealized.
            UiHelper.GetItemsRecursive(this.PictureLongListSelector, ref items);

            // Only the first added item is considered; any container whose DataContext equals it
            // is set to "Selected".
            if (e.AddedItems.Count > 0 && e.AddedItems[0] != null)
            {
               foreach (var controll in items)
               {
                   var item = (UserControl)controll;

                   if (e.AddedItems[0].Equals(item.DataContext))
                   {
                       var obj = item.DataContext as PictureItem;

                       this.selectedItem = obj;

                       VisualStateManager.GoToState(item, "Selected", true);
                       
                   }
               }
            }

            // Likewise, only the first removed item is considered, and matching containers return
            // to "Normal".
            if (e.RemovedItems.Count > 0 && e.RemovedItems[0] != null)
            {
                foreach (var controll in items)
                {
                    var item = (UserControl)controll;

                    if (e.RemovedItems[0].Equals(item.DataContext))
                    {
                        var obj = item.DataContext as PictureItem;

                        VisualStateManager.GoToState(item, "Normal", true);
                    }
                }
            }
        }

        private string SaveImage(Stream imageStream)
        {
            // Returns the string SetTempImage gives back, which becomes the crop page's navigation
            // parameter.
            return this.service.SetTempImage(imageStream);
        }

        private void PictureLongListSelector_OnItemRealized(object sender, ItemRealizationEventArgs e)
        { 
            var container = UiHelper.FindVisualChild<UserControl>(e.Container);

            if (container != null)
            {
                var item = e.Container.DataContext as PictureItem;

                // A newly realized container gets "Selected" only if its item equals selectedItem;
                // otherwise it is set to "Normal".
                if (item.Equals(this.selectedItem))
                {
                    VisualStateManager.GoToState(container, "Selected", true);
                } else
                {
                    VisualStateManager.GoToState(container, "Normal", true);
                }
            }
        }

        private void PictureLongListSelector_OnItemUnrealized(object sender, ItemRealizationEventArgs e)
        {
           
        }

        private void ListItem_OnTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            var item = sender as UserControl;

            if (item == null)
            {
                return;
            }

            var obj = item.DataContext as PictureItem;

            if (obj == null) return;

            // A tap navigates only when the tapped item is already the selector's SelectedItem,
            // compared by reference. Otherwise the tap does nothing here.
            if (this.PictureLongListSelector.SelectedItem != null && obj == this.PictureLongListSelector.SelectedItem)
            {
                this.NavigateTo(
                NavigationUtility.GetNavigationUri("/views/scaleandcroppage.xaml"),
                this.SaveImage(obj.Picture.GetImage()));
            }
        }

        private void ListItem_OnDoubleTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            var item = sender as UserControl;
            if (item == null) return;
            var obj = item.DataContext as PictureItem;
            if (obj == null) return;
            
            // A double tap navigates at once, whether or not the item is selected.
            this.NavigateTo(
            NavigationUtility.GetNavigationUri("/views/scaleandcroppage.xaml"),
            this.SaveImage(obj.Picture.GetImage()));
        }
    }
}
