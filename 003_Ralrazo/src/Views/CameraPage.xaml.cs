/*
 * Runs the camera capture screen. Each arrival reads a string parameter that switches GDR2 mode,
 * subscribes to app activation, the view model's focus and capture events and the hardware shutter
 * keys, then loads the camera settings. Each departure undoes those subscriptions, stops the
 * animations and unloads the camera. A photo can be taken with the on-screen buttons, the shutter
 * key or a tap on the viewfinder, each only in a ready state and each passing the current
 * viewfinder rectangle. When a still capture completes, the page navigates to the edit page and
 * hands over the shared CameraFlowManager, so leaving the page no longer disposes it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Windows.ApplicationModel.Store;
using Windows.System;
using Ralrazo.Models;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;
using Ralrazo.NewCore;
using Ralrazo.ViewModels;
using Microsoft.Devices;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Thickness = System.Windows.Thickness;
using Ralrazo.Localization;
using Ralrazo.NewCore.Logging;

using System.Windows.Media;
using System.Windows.Media.Animation;

using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;

namespace Ralrazo.Views
{
    public partial class CameraPage : RalrazoPage
    {
        private const string autofocusLockSoundPath = "Assets\\aflock.wav";

        private CameraViewModel viewModel = null;
        /// <summary>
        /// Rotation in degrees that ApplyRotationToButtons sets as the target of every button
        /// animation: 0, -90 or 90.
        /// </summary>
        private double screenRotation = 0.0;

        /// <summary>
        /// Taken from CameraFlowManager.Instance and passed on to the edit page after a capture, so
        /// both pages use one object.
        /// </summary>
        private CameraFlowManager cameraFlowManager = null;

        /// <summary>
        /// Set back to true on every arrival and cleared only by OnStillCaptureComplete.
        /// OnNavigatedFrom reads it to decide whether to dispose the flow manager.
        /// </summary>
        private bool shouldDisposeCameraFlow = true;

        public CameraPage()
            : base(true)
        {
            this.InitializeComponent();
            this.cameraFlowManager = CameraFlowManager.Instance;
            this.viewModel = new CameraViewModel(this, this.cameraFlowManager);

            // OrientationChanged fires only on a change, so PhoneApplicationPage_Loaded applies
            // the starting orientation itself.
            this.OrientationChanged += this.OnOrientationChanged;
            DataContext = this.viewModel;
        }
        public void OnOrientationChanged(
            object sender,
            Microsoft.Phone.Controls.OrientationChangedEventArgs e)
        {
            this.viewModel.Orientation = e.Orientation;
            this.ApplyRotationToButtons(e.Orientation);
        }
        
        protected override void OnPageNavigated(NavigationEventArgs e, object objectParam)
        {
            // A parameter that is not a string, including null, throws instead of defaulting to a
            // mode.
            if (!(objectParam is string))
            {
                throw new ArgumentException("Expecting string page parameter");
            }

            // Check if this page was navigated to in GDR2 mode
            string cameraMode = objectParam as string;
            // Only the exact string "GDR2" turns the mode on. Any other string shows the page
            // without an application bar.
            this.viewModel.GDR2Mode = cameraMode == "GDR2";

            // Setup app bar buttons
            if (this.viewModel.GDR2Mode)
            {
                // Builds the menu before the bar becomes visible. UpdateAppBar clears the old
                // items first, so repeated arrivals do not add duplicates.
                this.UpdateAppBar();
                this.ApplicationBar.IsVisible = true;
            }
            else
            {
                this.ApplicationBar.IsVisible = false;
            }

            // No system tray
            SystemTray.IsVisible = false;
            this.OpenShutter.Begin();

            // Event subscriptions.
            App.AppActivated += this.App_AppActivated;
            // Each subscription made here is removed in OnNavigatedFrom. App and CameraButtons
            // raise static events, so a handler left attached would keep this page referenced and
            // would fire twice after the next arrival.
            App.AppDeactivated += this.App_AppDeactivated;
            this.viewModel.ReviewImageAvailable += this.OnReviewImageAvailable;
            this.viewModel.StillCaptureComplete += this.OnStillCaptureComplete;
            this.viewModel.AutoFocusStarted += this.OnAutoFocusStarted;
            this.viewModel.PointFocusStarted += this.OnPointFocusStarted;
            this.viewModel.FocusCleared += this.OnFocusCleared;
            this.viewModel.AutoFocusLocked += this.OnAutoFocusLocked;
            this.viewModel.PointFocusLocked += this.OnPointFocusLocked;
            CameraButtons.ShutterKeyPressed += this.OnShutterKeyPressed;
            CameraButtons.ShutterKeyHalfPressed += this.OnShutterKeyHalfPressed;
            CameraButtons.ShutterKeyReleased += this.OnShutterKeyReleased;

            // Set our own preview brush in the Xaml file.
            this.CameraPreview.Visibility = Visibility.Visible;
            this.CaptureButton.Click += this.CaptureButton_Click;
            // Both capture buttons share one handler, so they follow the same state checks.
            this.CaptureButtonGDR2.Click += this.CaptureButton_Click;

            // Load the camera and initialize some settings.
            this.shouldDisposeCameraFlow = true;
            // Runs after every handler is attached, so focus and capture events the view model
            // raises from here on reach this page.
            this.viewModel.InitializeCameraSettings();
        }        
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            this.ApplicationBar.IsVisible = false;

            SystemTray.IsVisible = true;

            // Deregister for event handlers
            App.AppActivated -= this.App_AppActivated;
            App.AppDeactivated -= this.App_AppDeactivated;
            this.viewModel.ReviewImageAvailable -= this.OnReviewImageAvailable;
            this.viewModel.StillCaptureComplete -= this.OnStillCaptureComplete;
            this.viewModel.AutoFocusStarted -= this.OnAutoFocusStarted;
            this.viewModel.PointFocusStarted -= this.OnPointFocusStarted;
            this.viewModel.FocusCleared -= this.OnFocusCleared;
            this.viewModel.AutoFocusLocked -= this.OnAutoFocusLocked;
            this.viewModel.PointFocusLocked -= this.OnPointFocusLocked;

            // Unload the camera and camera button event handlers.
            CameraButtons.ShutterKeyPressed -= this.OnShutterKeyPressed;
            CameraButtons.ShutterKeyHalfPressed -= this.OnShutterKeyHalfPressed;
            CameraButtons.ShutterKeyReleased -= this.OnShutterKeyReleased;
            this.CaptureButton.Click -= this.CaptureButton_Click;
            this.CaptureButtonGDR2.Click -= this.CaptureButton_Click;

            // Releases the camera before the visuals are reset and the flow manager is possibly
            // disposed.
            this.viewModel.UnloadCamera();

            this.OpenShutter.Stop();
            this.CloseShutter.Stop();
            this.AutoFocusInProgress.Stop();
            this.AutoFocusLocked.Stop();
            this.PointFocusInProgress.Stop();
            // Replaces the preview brush with a new VideoBrush that has no source, which detaches
            // the preview from the unloaded camera.
            this.viewModel.PreviewBrush = new VideoBrush();

            // Skipped after a completed capture, because the edit page now holds the flow manager.
            if (this.shouldDisposeCameraFlow)
            {
                this.cameraFlowManager.Dispose();
            }
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Applies the orientation the page starts in, since OrientationChanged does not fire
            // for it.
            this.viewModel.Orientation = this.Orientation;
            this.ApplyRotationToButtons(this.Orientation);

            var left = this.LeftPadding.ActualWidth;
            var up = this.TopPadding.ActualHeight;
            // Clips the preview to a fixed 450 by 450 square whose corner sits after the left and
            // top padding elements.
            this.CameraPreviewClip.Rect = new Rect(left, up, 450, 450);

        }
        private void App_AppActivated(object sender, EventArgs e)
        {
            // Reloads the camera that App_AppDeactivated released.
            this.LoadCameraAsync();

            Logger.Info(this.shutterBottomTransform.Y.ToString(), "App_AppActivated", "c:\\Open\\appsrc\\Ralrazo\\Views\\CameraPage.xaml.cs", 179);

            if (this.shutterTopTransform.Y != -302)
            {
                this.OpenShutter.Begin();
            }
        }
        private void App_AppDeactivated(object sender, EventArgs e)
        {
            this.viewModel.UnloadCamera();
        }

        // Update the application bar with appropriate options
        private void UpdateAppBar()
        {
            this.ApplicationBar.MenuItems.Clear();

            // Open the lens picker
            ApplicationBarMenuItem lensMenuItem = new ApplicationBarMenuItem();
            lensMenuItem.Text = StringLibrary.CameraView_LensesMenuItem_Text;
            this.ApplicationBar.MenuItems.Add(lensMenuItem);
            lensMenuItem.Click += this.LensMenuClick;

            // Open the camera settings
            ApplicationBarMenuItem settingsMenuItem = new ApplicationBarMenuItem();
            settingsMenuItem.Text = StringLibrary.CameraView_PhotoSettingsMenuItem_Text;
            this.ApplicationBar.MenuItems.Add(settingsMenuItem);
            settingsMenuItem.Click += this.PhotoSettingsMenuClick;
        }

        private void CaptureButton_Click(object sender, RoutedEventArgs e)
        {
            // Captures only in the two ready states. A press while focusing or capturing is
            // ignored.
            if (viewModel.State == ViewModelStatesEnum.CameraReadyNoFocus ||
                viewModel.State == ViewModelStatesEnum.CameraReadyFocusLocked)
            {
                var viewfinder = this.GetViewfinderPosition();
                this.viewModel.TakePhotoWithCameraButton(viewfinder);
            }
        }
        private void OnShutterKeyPressed(object sender, EventArgs e)
        {
            // A full shutter-key press follows the same rules as the on-screen capture buttons.
            if (viewModel.State == ViewModelStatesEnum.CameraReadyNoFocus ||
                viewModel.State == ViewModelStatesEnum.CameraReadyFocusLocked)
            {
                var viewfinder = this.GetViewfinderPosition();
                this.viewModel.TakePhotoWithCameraButton(viewfinder);
            }
        }
        private void OnShutterKeyReleased(object sender, EventArgs e)
        {
            // Releasing the shutter key clears any focus that a half press started.
            this.viewModel.ClearAutoFocus();
        }
        private void OnShutterKeyHalfPressed(object sender, EventArgs e)
        {
            this.viewModel.BeginAutoFocusIfSupported();
        }
        private void OnViewfinderTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Tap-to-focus works only while no focus is locked. It centers the brackets on the
            // tap: with 100 by 100 brackets, a tap at (200, 300) gives a translation of (150,
            // 250).
            if (viewModel.State == ViewModelStatesEnum.CameraReadyNoFocus)
            {
                // Place the animation at the tap location
                // Graphics rotate with the phone, so we need to figure out where in the visible page this should go
                System.Windows.Point tapPosition = e.GetPosition(this.RalrazoPreviewTapTarget);
                CompositeTransform t = this.PointFocusBrackets.RenderTransform as CompositeTransform;
                t.TranslateX = tapPosition.X - this.PointFocusBrackets.Width / 2;
                t.TranslateY = tapPosition.Y - this.PointFocusBrackets.Height / 2;

                // Find the x and y coordinates on the screen (in landscape, this is the physical screen, in portrait the curved line leaves us in a funny position)
                System.Windows.Point posOnScreen = e.GetPosition(this);
                // The view model receives both the viewfinder rectangle and the tap position
                // relative to the whole page, not to the tap target.
                var viewfinder = this.GetViewfinderPosition();
                this.viewModel.BeginPointFocusAndCapture(viewfinder, posOnScreen);
            }
        }

        private async void LensMenuClick(object sender, EventArgs e)
        {
            // The doubled braces in the format string put the app id inside a single pair of
            // braces, which excludes this app from the lens picker.
            await Launcher.LaunchUriAsync(new Uri(String.Format("ms-lenspicker:?excludedProductId={{{0}}}", CurrentApp.AppId.ToString()), UriKind.RelativeOrAbsolute));
        }
        private void PhotoSettingsMenuClick(object sender, EventArgs e)
        {
            Launcher.LaunchUriAsync(new Uri("ms-settings-camera:"));
        }
        private async void GDR2CameraBack_Click(object sender, RoutedEventArgs e)
        {
            // Opens the camera roll album in the photo viewer.
            await Launcher.LaunchUriAsync(new Uri(@"ms-photoviewer:?album=CameraRoll"));
        }
        private void OnPointFocusStarted()
        {
            this.PointFocusInProgress.Begin();
        }
        private void OnPointFocusLocked()
        {
            // Stops the in-progress animation before starting the locked one, so the two never run
            // together.
            this.PointFocusInProgress.Stop();
            this.PointFocusLocked.Begin();
        }
        private void OnAutoFocusStarted()
        {
            this.AutoFocusInProgress.Begin();
        }
        private void OnAutoFocusLocked()
        {
            this.AutoFocusInProgress.Stop();
            this.AutoFocusLocked.Begin();

            this.PlayFocusLockedSoundIfEnabled();
        }
        private void OnFocusCleared()
        {
            this.PointFocusInProgress.Stop();
            this.PointFocusLocked.Stop();
            this.AutoFocusInProgress.Stop();
            this.AutoFocusLocked.Stop();
        }
        private void OnReviewImageAvailable()
        {
            // Clears every focus visual before closing the shutter over the review image.
            this.OnFocusCleared();
            this.CloseShutter.Begin();           
        }
        private void OnStillCaptureComplete()
        {
            // Set before navigating, so the OnNavigatedFrom that follows keeps the flow manager
            // alive for the edit page.
            this.shouldDisposeCameraFlow = false;

            // Navigate to the edit image page, passing the camera flow manager as the page param
            NavigateTo(NavigationUtility.GetNavigationUri("/views/editimagepage.xaml"), this.cameraFlowManager);
        }
        private void LoadCameraAsync()
        {
            this.viewModel.EnsureCameraLoaded();
        }
        private void ApplyRotationToButtons(PageOrientation orientation)
        {
            // Portrait orientations map to 0 degrees, LandscapeLeft to -90 and LandscapeRight to
            // 90. Any other value keeps the previous rotation.
            if (this.IsPortrait(orientation))
            {
                this.screenRotation = 0;
            }
            else if (orientation == PageOrientation.LandscapeLeft)
            {
                this.screenRotation = -90;
            }
            else if (orientation == PageOrientation.LandscapeRight)
            {
                this.screenRotation = 90;
            }

            // All seven button animations get the same target before RotateAnimation starts, so
            // the icons turn together.
            this.OpenCameraRollAnimation.To = this.screenRotation;
            this.ToggleGridlinesAnimation.To = this.screenRotation;
            this.SetFlashStateAnimation.To = this.screenRotation;
            this.ToggleCameraAnimation.To = this.screenRotation;
            this.CaptureButtonAnimation.To = this.screenRotation;
            this.ShutterRotateAnimation.To = this.screenRotation;
            this.CaptureButtonGDR2Animation.To = this.screenRotation;
            int bottomMargin = 0;
            // The bottom margin depends on the mode. It is 72 in GDR2 mode when landscape, 32 in
            // GDR2 mode when portrait, and 0 when GDR2 mode is off.
            if (this.viewModel.GDR2Mode && this.screenRotation != 0)
            {
                bottomMargin = 72;
            }
            else if (this.viewModel.GDR2Mode)
            {
                bottomMargin = 32;
            }
            this.ButtonLayoutContainer.Margin = new Thickness(15, 0, 15, bottomMargin);
            this.RotateAnimation.Begin();
        }
        private Size SwapHeightAndWidth(Size originalSize)
        {
            return new Size(originalSize.Height, originalSize.Width);
        }
        private bool IsPortrait(PageOrientation orientation)
        {
            return orientation == PageOrientation.Portrait || 
                orientation == PageOrientation.PortraitDown ||
                orientation == PageOrientation.PortraitUp || 
                orientation == PageOrientation.PortraitDown;
        }
        private void PlayFocusLockedSoundIfEnabled()
        {
            // Plays only while no focus is locked yet and the user has enabled the shutter sound.
            // The sound is loaded from the app resource on every call.
            if (this.viewModel.State == ViewModelStatesEnum.CameraReadyNoFocus &&
                this.viewModel.IsShutterSoundEnabledByUser)
            {
                Stream stream = Application.GetResourceStream(new System.Uri(autofocusLockSoundPath, System.UriKind.Relative)).Stream;
                SoundEffect se = SoundEffect.FromStream(stream);

                // An XNA SoundEffect used outside the XNA game loop needs
                // FrameworkDispatcher.Update before it plays.
                FrameworkDispatcher.Update();
                se.Play();
            }
        }
        private Rect GetViewfinderPosition()
        {
            double left = this.LeftPadding.ActualWidth;
            double top = this.TopPadding.ActualHeight;
            // Returns a square positioned after the padding elements, with each side equal to the
            // height value of the viewfinder row.
            Rect viewfinderRect = new Rect(left, top, this.ViewFinderRow.Height.Value, this.ViewFinderRow.Height.Value);
            return viewfinderRect;
        }
    }
}
