using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Ralrazo.Models;
using Ralrazo.ViewModels;

namespace Ralrazo.Views
{
    /// <summary>
    /// Page that allows a user to rotate an image around the Z-axis in 1* increments.
    /// </summary>
    public partial class ImageStraighteningPage : RalrazoPage
    {
        private CameraFlowManager cameraFlowManager;

        /// <summary>
        /// Constructs an instance of <see cref="ImageStraighteningPage"/>.
        /// </summary>
        public ImageStraighteningPage()
            : base(true)
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Create all application bar menu items here
        /// </summary>
        protected override void CreateApplicationBarItems()
        {
            // A new dark, minimized bar replaces any inherited one so it sits over the photo
            // without hiding it.
            this.ApplicationBar = new ApplicationBar()
                                  {
                                      Mode = ApplicationBarMode.Minimized, 
                                      Opacity = Common.Constants.ApplicationBarOpacity, 
                                      IsVisible = true, 
                                      IsMenuEnabled = false, 
                                      BackgroundColor = Common.Constants.ApplicationBarBackgroundColor, 
                                      ForegroundColor = Colors.White
                                  };

            var checkButton = CreateApplicationBarIconButton(Localization.StringLibrary.AppBar_Done, Utilities.MultiResImageChooserUri.CheckUri);
            checkButton.Click += this.CheckButtonOnClick;
            this.ApplicationBar.Buttons.Add(checkButton);
        }

        private void CheckButtonOnClick(object sender, EventArgs eventArgs)
        {
            this.GoBack();
        }

        /// <summary>
        /// Inheritors can override this method to run code after navigation
        /// </summary>
        /// <param name="e">Navigation parameters passed from NavigationService</param>
        /// <param name="param">User defined parameters passed from NavigationService</param>
        protected override void OnPageNavigated(NavigationEventArgs e, object param)
        {
            // Verify we are in the camera flow
            this.cameraFlowManager = CameraFlowManager.Instance;
            // The page only works within the camera flow; without its manager navigation fails at
            // once.
            if (this.cameraFlowManager == null)
            {
                throw new ArgumentException();
            }

            // The view model receives the shared flow manager so the rotation applies to the photo
            // in that flow.
            this.ViewModel = new ImageStraighteningViewModel(this, App.ApiModel, this.cameraFlowManager);
        }

        /// <summary>
        /// Each tap adds one degree and reapplies the rotation immediately.
        /// </summary>
        private void IncreaseRotationButton_OnClick(object sender, RoutedEventArgs e)
        {
            (this.ViewModel as ImageStraighteningViewModel).CurrentRotation += 1;
            (this.ViewModel as ImageStraighteningViewModel).RotateCommand.Execute(true);
        }
    }
}
