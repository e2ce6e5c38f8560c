/*
 * Profile header that relays the grid/list toggles and two button clicks as events, and exposes
 * two bindable bool properties that enable or disable the photo-maps and photos-of-you buttons.
 * Setting HasPhotosOfYou or HasPhotoMaps from code or a binding runs a static change callback,
 * which finds the owning instance and copies the new value to the matching button's IsEnabled.
 * Each event is raised only when it has subscribers.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Ralrazo.Controls
{
    public partial class ProfileGridListHeaderControl
    {
        /// <summary>
        /// The change callback runs only when the stored value actually changes, so the button
        /// keeps its starting IsEnabled until the property first takes a different value.
        /// </summary>
        public static readonly DependencyProperty HasPhotosOfYouProperty =
            DependencyProperty.Register("HasPhotosOfYou", typeof (bool), typeof (ProfileGridListHeaderControl),
                new PropertyMetadata(OnHasPhotosOfYouChanged));

        public bool HasPhotosOfYou
        {
            get { return (bool) GetValue(HasPhotosOfYouProperty); }
            set { SetValue(HasPhotosOfYouProperty, value); }
        }

        public static readonly DependencyProperty HasPhotoMapsProperty =
            DependencyProperty.Register("HasPhotoMaps", typeof(bool), typeof(ProfileGridListHeaderControl),
                new PropertyMetadata(OnHasPhotoMapsChanged));

        public bool HasPhotoMaps
        {
            get { return (bool)GetValue(HasPhotoMapsProperty); }
            set { SetValue(HasPhotoMapsProperty, value); }
        }

        private static void OnHasPhotosOfYouChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var me = d as ProfileGridListHeaderControl;
            if (me != null)
            {
                // If the new value is not a bool, the cast yields null instead of throwing, and
                // the button is left untouched.
                bool? visibility = e.NewValue as bool?;
                if (visibility != null)
                {
                    me.PhotosOfYouButton.IsEnabled = (bool)visibility;
                }                
            }
        }

        private static void OnHasPhotoMapsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var me = d as ProfileGridListHeaderControl;
            if (me != null)
            {
                bool? visibility = e.NewValue as bool?;
                if (visibility != null)
                {
                    me.PhotoMapsButton.IsEnabled = (bool)visibility;
                }
            }
        }

        public event EventHandler GridViewSelected;

        public event EventHandler ListViewSelected;

        public event EventHandler PhotoMapsButtonClicked;

        public event EventHandler PhotosOfYouButtonClicked;

        public ProfileGridListHeaderControl()
        {
            InitializeComponent();
        }

        private void Gridview_OnChecked(object sender, RoutedEventArgs e)
        {
            if (GridViewSelected != null)
            {
                GridViewSelected(this, EventArgs.Empty);
            }
        }

        private void ListView_OnChecked(object sender, RoutedEventArgs e)
        {
            if (ListViewSelected != null)
            {
                ListViewSelected(this, EventArgs.Empty);
            }
        }

        private void Maps_OnClick(object sender, RoutedEventArgs e)
        {
            if (PhotoMapsButtonClicked != null)
            {
                PhotoMapsButtonClicked(this, EventArgs.Empty);
            }
        }

        private void PhotosOfYouButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (PhotosOfYouButtonClicked != null)
            {
                // Unlike the other events, this one passes the clicked button as sender rather
                // than the header control, so handlers that cast sender should expect the button.
                PhotosOfYouButtonClicked(sender, EventArgs.Empty);
            }
        }
    }
}
