namespace Ralrazo.Views
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Ralrazo.ImageProcessing;
    using Ralrazo.Models;
    using Ralrazo.NewCore.Logging;
    using Ralrazo.ViewModels;
    using Ralrazo.Utilities;
    using Microsoft.Phone.Shell;

    /// <summary>
    /// The edit image page.
    /// </summary>
    public partial class EditImagePage : RalrazoPage
    {
        /// <summary>
        /// Maximum distance a tilt shift point can be from another.
        /// Magnitude controls the maximum size of the blur effect.
        /// </summary>
        private const double maxTiltShiftPointSeperation = 0.6;

        /// <summary>
        /// Minimum distance a tilt shift point can be from another.
        /// Magnitude controls the minumum size of the blur effect.
        /// Value is a percentage of the total image width.
        /// </summary>
        private const double minTiltShiftPointSeperation = 0.1;

        /// <summary>
        /// The animation ofset.
        /// </summary>
        private const double AnimationOffset = 0.075;

        /// <summary>
        /// The max bound offset.
        /// </summary>
        private const double MaxBoundOffset = 4.5;

        /// <summary>
        /// The pixel first position.
        /// </summary>
        private Point shiftPoint1 = new Point();

        /// <summary>
        /// The pixel second position.
        /// </summary>
        private Point shiftPoint2 = new Point();

        /// <summary>
        /// The last angle the finger drag made to the X plane
        /// </summary>
        private double lastShiftAngle = 0;

        /// <summary>
        /// The current angle the finger drag made to the X plane during mouse move events.
        /// </summary>
        private double currentShiftAngle = 0;

        /// <summary>
        /// The image storage service.
        /// </summary>
        private IImageStorageService imageStorageService;

        /// <summary>
        /// Indicates whether the page is loaded or not.
        /// </summary>
        private bool loaded;

        /// <summary>
        /// Prevents the tilt shift fade-in animation from playing under certain circumstances.
        /// </summary>
        private bool pinchFinished = false;

        /// <summary>
        /// Prevents the tilt shift fade-in animation from playing under certain circumstances.
        /// </summary>
        private bool pinchStarted = false;

        /// <summary>
        /// Prevents the tilt shift fade-in animation from playing under certain circumstances.
        /// </summary>
        private bool tapOccured = false;

        /// <summary>
        /// The animation timer.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer animationTimer;

        /// <summary>
        /// The view model for this page.
        /// </summary>
        private EditImageViewModel vm = null;

        /// <summary>
        /// Stores the tilt shift mask bitmap.
        /// </summary>
        private WriteableBitmap tiltShiftBitmap = null;

        /// <summary>
        /// The camera flow manager object.
        /// </summary>
        private CameraFlowManager cameraFlowManager = null;

        /// <summary>
        /// Initializes a new instance of the EditImagePage class.
        /// </summary>
        public EditImagePage() : base(true)
        {
            this.InitializeComponent();

            // The mask bitmap is sized once from the mask element's design size; it is cleared and
            // re-rendered into on every apply, never reallocated.
            this.tiltShiftBitmap = new WriteableBitmap((int)this.TiltShiftMask.Width, (int)this.TiltShiftMask.Height);
            this.imageStorageService = new IsolatedStorageImageService();

            // Selection-change scrolling is ignored until this fires, so selections during
            // construction and template setup start no animation.
            Loaded += EditImagePage_Loaded;
        }

        void EditImagePage_Loaded(object sender, RoutedEventArgs e)
        {
            loaded = true;
        }

        /// <summary>
        /// Handles the page navigated event.
        /// </summary>
        /// <param name="e">The event args.</param>
        /// <param name="param">The navigation param.</param>
        protected async override void OnPageNavigated(System.Windows.Navigation.NavigationEventArgs e, object param)
        {
            this.cameraFlowManager = CameraFlowManager.Instance;
            if (this.cameraFlowManager == null)
            {
                throw new ArgumentException();
            }

            // Reloads the picture only when this navigation was not started by the app and the
            // flow manager holds no image. The temp file and viewport come from the navigation
            // parameter; without that parameter the page stays empty.
            if (!e.IsNavigationInitiator && this.cameraFlowManager.UploadImage == null)
            {
                var navParam = param as NewCore.EditPhotoPageParameters;
                if (navParam == null)
                {
                    return;
                }

                var mgr = CameraFlowManager.Instance;
                var imageBytes = this.imageStorageService.GetImageAsByteArray(navParam.TempfileName);
                var viewport = new Viewport()
                {
                    Length = navParam.ViewportLength,
                    X = navParam.ViewportX,
                    Y = navParam.ViewportY
                };

                await mgr.LoadImageAsync(imageBytes, viewport);
                this.HideLoading();
            }

            this.ApplicationBar.IsVisible = true;
            // Reuses the existing view model on later navigations, so edits already made are kept.
            if (this.ViewModel == null || this.vm == null)
            {
                this.vm = new EditImageViewModel(this, this.cameraFlowManager);
                this.ViewModel = this.vm;
            }

            // Subscribed on every navigation; the handler removes itself after the first layout
            // pass.
            FilterStrip.LayoutUpdated += new System.EventHandler(this.FilterStrip_LayoutUpdated);
        }

        /// <summary>
        /// Dispose of the resources
        /// </summary>
        public void Dispose()
        {
            this.vm.Dispose();
        }

        /// <summary>
        /// Creates the application bar.
        /// </summary>
        protected override void CreateApplicationBarItems()
        {
            base.ApplicationBar = new ApplicationBar()
            {
                Mode = ApplicationBarMode.Default,
                Opacity = Common.Constants.ApplicationBarOpacity,
                IsVisible = true,
                IsMenuEnabled = false,
                BackgroundColor = Common.Constants.ApplicationBarBackgroundColor,
                ForegroundColor = Colors.White
            };

            ////AppBar Done button
            var doneAppBarButton = CreateApplicationBarIconButton(Localization.StringLibrary.AppBar_Done, MultiResImageChooserUri.CheckUri);
            doneAppBarButton.Click += EditPhotoCommand;
            this.ApplicationBar.Buttons.Add(doneAppBarButton);
        }

        /// <summary>
        /// Calls the exit command when the done button is clicked
        /// </summary>
        /// <param name="sender">The sender of the message</param>
        /// <param name="e">The event arguments</param>
        private void EditPhotoCommand(object sender, EventArgs e)
        {
            // A missing view model is only logged, so the Done button then does nothing.
            if (ViewModel as EditImageViewModel != null)
            {
                (ViewModel as EditImageViewModel).NextCommand.Execute(null);
            }
            else
            {
                Logger.Info("EditImageViewModel is null", "EditPhotoCommand");
            }
        }

        /// <summary>
        /// Returns the distance between two points.
        /// </summary>
        /// <param name="p1">The first measure point.</param>
        /// <param name="p2">The second measure point.</param>
        /// <returns>The distance found.</returns>
        private static double DistanceBetween(Point p1, Point p2)
        {
            return Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2));
        }

        /// <summary>
        /// Returns the angular difference between two sets of PinchContactPoints.
        /// </summary>
        /// <param name="pointSet1">The first point set to compare.</param>
        /// <param name="pointSet2">The point set to compare with.</param>
        /// <returns>The new angle.</returns>
        private static double AngleBetween(PinchContactPoints pointSet1, PinchContactPoints pointSet2)
        {
            // Returns radians: the original pair's angle minus the current pair's angle, or 0 if
            // either pair is null.
            if (pointSet1 != null && pointSet2 != null)
            {
                double angle1 = Math.Atan2(pointSet1.PrimaryContact.Y - pointSet1.SecondaryContact.Y, pointSet1.PrimaryContact.X - pointSet1.SecondaryContact.X);
                double angle2 = Math.Atan2(pointSet2.PrimaryContact.Y - pointSet2.SecondaryContact.Y, pointSet2.PrimaryContact.X - pointSet2.SecondaryContact.X);

                return angle1 - angle2;
            }

            return 0;
        }

        /// <summary>
        /// Applies the tilt shift effect to the viewfinder.
        /// </summary>
        private void ApplyTiltShift()
        {
            // The opacity mask must be rebuilt before rendering, or the bitmap would capture the
            // previous mask.
            this.UpdateTiltShiftOpacityMask();
            this.RenderTiltShiftMask();
            this.vm.ApplyTiltShiftCommand.Execute(null);

            this.TiltShiftFadeInOut.Begin();
        }

        /// <summary>
        /// Resets the tilt shift parameters.
        /// </summary>
        private void ResetTiltShiftParameters()
        {
            // The points are fractions of the mask's width and height: the centre and a point a
            // quarter of the height below it.
            this.shiftPoint1 = new Point(0.5, 0.5);
            this.shiftPoint2 = new Point(0.5, 0.75);
            this.lastShiftAngle = 0;
            this.currentShiftAngle = 0;
        }

        /// <summary>
        /// Updates the tilt-shift opacity mask.
        /// </summary>
        private void UpdateTiltShiftOpacityMask()
        {
            // This is a three-state checkbox: checked gives a radial mask, indeterminate (null) a
            // linear one, unchecked a transparent brush.
            bool? isChecked = this.TiltShift.IsChecked;
            Brush maskBrush = new SolidColorBrush(Colors.Transparent);
            if (isChecked.HasValue && isChecked.Value)
            {
                maskBrush = this.BuildRadialOpacityMask();
            }
            else if (!isChecked.HasValue)
            {
                maskBrush = this.BuildLinearOpacityMask();
            }

            this.TiltShiftMask.OpacityMask = maskBrush;
        }

        /// <summary>
        /// Renders the tilt shift mask to the bitmap.
        /// </summary>
        private void RenderTiltShiftMask()
        {
            // we only need to render the tilt shift mask if TiltShift has been turned on at least once.
            bool? isChecked = this.TiltShift.IsChecked;
            // Only an explicit unchecked state clears the view model's mask; both checked and
            // indeterminate render one.
            if (isChecked.HasValue && !isChecked.Value)
            {
                this.vm.TiltShiftMask = null;
            }
            else
            {
                // The mask may be mid-fade. Rendering at full opacity and then restoring the value
                // makes the bitmap hold the whole mask, whatever the animation state.
                double opacity = this.TiltShiftMask.Opacity;
                this.TiltShiftMask.Opacity = 1;
                // The bitmap is cleared first so no pixels from the previous render remain.
                Array.Clear(this.tiltShiftBitmap.Pixels, 0, this.tiltShiftBitmap.Pixels.Length);
                this.tiltShiftBitmap.Render(this.TiltShiftMask, new CompositeTransform());
                this.tiltShiftBitmap.Invalidate();
                this.TiltShiftMask.Opacity = opacity;
                this.vm.TiltShiftMask = this.tiltShiftBitmap;
            }
        }

        /// <summary>
        /// Builds a radial opacity mask for the tilt shift mask.
        /// </summary>
        /// <returns>The radial opacity mask.</returns>
        private Brush BuildRadialOpacityMask()
        {
            // The mask is transparent at shiftPoint1 and fully black at the distance to
            // shiftPoint2. With the reset points the radius is 0.25 of the element's size.
            var mask = new RadialGradientBrush();
            mask.GradientOrigin = this.shiftPoint1;
            mask.Center = this.shiftPoint1;
            mask.RadiusX = mask.RadiusY = EditImagePage.DistanceBetween(this.shiftPoint1, this.shiftPoint2);
            mask.GradientStops.Add(new GradientStop() { Color = Colors.Black, Offset = 1 });
            mask.GradientStops.Add(new GradientStop() { Color = Colors.Transparent, Offset = 0 });
            return mask;
        }

        /// <summary>
        /// Builds a linear opacity mask for the tilt shift mask.
        /// </summary>
        /// <returns>The linear opacity mask.</returns>
        private Brush BuildLinearOpacityMask()
        {
            var mask = new LinearGradientBrush();
            // StartPoint mirrors shiftPoint2 through shiftPoint1, so shiftPoint1 is the gradient's
            // midpoint. With (0.5,0.5) and (0.5,0.75) it runs from y 0.25 to 0.75, and the clear
            // band at offsets 0.45 to 0.55 covers y 0.475 to 0.525.
            mask.StartPoint = new Point(2 * this.shiftPoint1.X - this.shiftPoint2.X, 2 * this.shiftPoint1.Y - this.shiftPoint2.Y);
            mask.EndPoint = this.shiftPoint2;
            mask.GradientStops.Add(new GradientStop() { Color = Colors.Black, Offset = 0 });
            mask.GradientStops.Add(new GradientStop() { Color = Colors.Transparent, Offset = 0.45 });
            mask.GradientStops.Add(new GradientStop() { Color = Colors.Transparent, Offset = 0.55 });
            mask.GradientStops.Add(new GradientStop() { Color = Colors.Black, Offset = 1 });
            return mask;
        }

        /// <summary>
        /// Handles Tilt Shift checkbox status has changed.
        /// Checked => show radial mask
        /// Intermediate => show linear mask
        /// Unchecked => no mask
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void TiltShift_Changed(object sender, RoutedEventArgs e)
        {
            this.ResetTiltShiftParameters();
            this.ApplyTiltShift();
        }

        /// <summary>
        /// Handles the tilt shift mask manipulation started event.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void TiltShiftMask_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            if (this.vm.TiltShiftState == TiltShiftState.Disabled)
            {
                return;
            }

            // Stays true only if no delta event clears it, which marks a tap without movement.
            this.tapOccured = true;
            // temporarily remove tilt-shift while the user is in the process of editing to increase performance
            this.vm.TiltShiftMask = null;
            this.vm.ApplyTiltShiftCommand.Execute(null);

            this.TiltShiftFadeIn.Begin();
        }

        /// <summary>
        /// Handles the tilt shift mask manipulation delta event.
        /// </summary>
        /// <param name="sender">The sending control.</param>
        /// <param name="e">ManipulationDeltaEventArgs.</param>
        private void TiltShiftMask_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            //// Note: ManipulationDelta fires for all fingers on the screen. When we let off a pinch, ManipulationDelta
            //// does not necessarily stop firing. Therefore, we need keep track whether fingers were pinching and when
            //// they were not, prevent them from changing the size or shape of the mask.
            if (this.pinchStarted && e.PinchManipulation == null)
            {
                // A pinch ended while fingers are still down. From now until the manipulation
                // completes, delta events are ignored.
                this.pinchStarted = false;
                this.pinchFinished = true;
            }

            if (this.vm.TiltShiftState == TiltShiftState.Disabled || this.pinchFinished)
            {
                return;
            }

            this.tapOccured = false;
            // The origin is clamped to the displayed image so the focus point cannot leave the
            // picture.
            Point origin = e.ManipulationOrigin;
            origin.X = Math.Max(0, origin.X);
            origin.X = Math.Min(origin.X, this.OriginalImage.Width);
            origin.Y = Math.Max(0, origin.Y);
            origin.Y = Math.Min(origin.Y, this.OriginalImage.Height);

            double distanceBetween = EditImagePage.DistanceBetween(this.shiftPoint1, this.shiftPoint2);
            // The angle restarts from the value saved at the last completion because the pinch
            // reports rotation since the gesture began, not per event.
            this.currentShiftAngle = this.lastShiftAngle;
            if (e.PinchManipulation != null)
            {
                this.pinchStarted = true;
                distanceBetween *= e.PinchManipulation.DeltaScale;
                this.currentShiftAngle += EditImagePage.AngleBetween(e.PinchManipulation.Original, e.PinchManipulation.Current);
            }

            // Separation is kept between 0.1 and 0.6 of the mask size. For example, 0.25 pinched
            // by 3 gives 0.75, which is clamped to 0.6.
            distanceBetween = Math.Min(EditImagePage.maxTiltShiftPointSeperation, Math.Max(EditImagePage.minTiltShiftPointSeperation, distanceBetween));
            this.MoveTiltShift(origin, distanceBetween);
        }

        /// <summary>
        /// Moves the tilt-shift points based on the current origin of the finger and the angle it has been moved since it was put down.
        /// </summary>
        /// <param name="origin">The origin of the manipulation ray to move the tilt shift points around.</param>
        /// <param name="distanceBetween">The distance (scale) between the two tilt shift points.</param>
        private void MoveTiltShift(Point origin, double distanceBetween)
        {
            // At angle 0 the cosine term goes to Y and the sine term to X, so the second point
            // lies straight below the first. This matches the reset layout.
            double xOffset = distanceBetween * Math.Cos(this.currentShiftAngle);
            double yOffset = distanceBetween * Math.Sin(this.currentShiftAngle);

            // The origin is in pixels; dividing by the mask size gives the 0–1 fractions the
            // gradient brushes use.
            this.shiftPoint1.X = origin.X / this.TiltShiftMask.Width;
            this.shiftPoint1.Y = origin.Y / this.TiltShiftMask.Height;
            
            this.shiftPoint2.X = (origin.X / this.TiltShiftMask.Width) + yOffset;
            this.shiftPoint2.Y = (origin.Y / this.TiltShiftMask.Height) + xOffset;

            this.UpdateTiltShiftOpacityMask();
        }

        /// <summary>
        /// Handles the tilt shift manipulation completed event.
        /// </summary>
        /// <param name="sender">The sender of the event (TiltShiftMask).</param>
        /// <param name="e">The manipulation event arguments.</param>
        private void TiltShiftMask_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            if (this.vm.TiltShiftState == TiltShiftState.Disabled)
            {
                return;
            }

            this.pinchFinished = this.pinchStarted = false;
            // Saves the pinch rotation so the next gesture continues from it.
            this.lastShiftAngle = this.currentShiftAngle;

            // a plain tap without any movement moves the tilt shift to the tap origin.
            if (this.tapOccured)
            {
                double distanceBetween = EditImagePage.DistanceBetween(this.shiftPoint1, this.shiftPoint2);
                // A tap keeps the current size and angle and only moves the centre to the tap
                // point.
                this.MoveTiltShift(e.ManipulationOrigin, distanceBetween);
            }
            
            // The mask cleared at manipulation start is rendered and applied again here, once,
            // after editing ends.
            this.RenderTiltShiftMask();
            this.vm.ApplyTiltShiftCommand.Execute(null);

            this.TiltShiftFadeOut.Begin();
        }

        /// <summary>
        /// Handles LUX check change.
        /// </summary>
        /// <param name="sender">The sender which raised the event.</param>
        /// <param name="e">The RoutedEventArgs.</param>
        private void Lux_Changed(object sender, RoutedEventArgs e)
        {
            if (this.Lux.IsChecked.Value)
            {
                this.LuxFadeIn.Begin();
            }
            else
            {
                this.LuxFadeOut.Begin();
            }
        }

        /// <summary>
        /// Handles the rotate button tap event.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void Rotate_Tap(object sender, GestureEventArgs e)
        {
            // The argument tells the rotate command whether tilt shift is disabled.
            this.vm.RotateCommand.Execute(this.vm.TiltShiftState == TiltShiftState.Disabled);
            if (this.vm.TiltShiftState != TiltShiftState.Disabled)
            {
                // Rotates each fractional point 90 degrees with (x, y) becoming (y, 1 − x), so the
                // mask follows the picture. For example, (0.5, 0.75) becomes (0.75, 0.5).
                this.shiftPoint1 = new Point(this.shiftPoint1.Y, 1 - this.shiftPoint1.X);
                this.shiftPoint2 = new Point(this.shiftPoint2.Y, 1 - this.shiftPoint2.X);
                this.ApplyTiltShift();
            }
        }

        /// <summary>
        /// Necessary to remove the handler, because without it FilterStrip_OnSelectionChanged is called and posts a message to centralize the selected item but
        /// with scroll, for the first three items, it brings nothing because we are on top of the sroll.
        /// </summary>
        /// <param name="sender">The filter strip</param>
        /// <param name="e">Arguments</param>
        private void FilterStrip_LayoutUpdated(object sender, EventArgs e)
        {
            FilterStrip.LayoutUpdated -= FilterStrip_LayoutUpdated;
        }

        /// <summary>
        /// Called when FilterStrips selection has changed, which according to documentation only happens on trigger events (Tap, Drag etc),
        /// not programmatically.
        /// </summary>
        /// <param name="sender">The FilterStrip</param>
        /// <param name="e">The Selection changed arguments.</param>
        private void FilterStrip_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.loaded)
            {
                return;
            }

            // Assumes the strip's first visual child is its ScrollViewer; if it is not, no
            // animation starts.
            DependencyObject childObject = VisualTreeHelper.GetChild(FilterStrip, 0);

            var scrollViewer = childObject as ScrollViewer;
            if (scrollViewer != null)
            {
                StartScrollAnimation(scrollViewer);
            }
        }

        /// <summary>
        /// Initiates the item centralizing animation.
        /// </summary>
        /// <param name="scrollViewer">The scrollviewer of the list.</param>
        private void StartScrollAnimation(ScrollViewer scrollViewer)
        {
            double totalOffset = EditImagePage.CalculateOffset(FilterStrip.SelectedIndex);

            // Each tick moves 0.075 toward the target offset and stops once within that step.
            if (this.animationTimer != null)
            {
                this.animationTimer.Stop();
            }

            var timer = new System.Windows.Threading.DispatcherTimer();
            this.animationTimer = timer;
            this.animationTimer.Interval = TimeSpan.FromMilliseconds(EditImagePage.minTiltShiftPointSeperation);
            this.animationTimer.Tick += (sender, args) =>
            {
                double currentOffset = scrollViewer.HorizontalOffset;
                // Also stops when scrolling right past the item count minus 4.5, which the strip
                // cannot scroll beyond.
                if (Math.Abs(currentOffset - totalOffset) <= EditImagePage.AnimationOffset ||
                    (currentOffset < totalOffset && currentOffset > this.FilterStrip.Items.Count - EditImagePage.MaxBoundOffset))
                {
                    timer.Stop();
                    if (this.animationTimer == timer)
                    {
                        this.animationTimer = null;
                    }

                    return;
                }

                double newOffset = currentOffset > totalOffset ? currentOffset - EditImagePage.AnimationOffset : currentOffset + EditImagePage.AnimationOffset;
                scrollViewer.ScrollToHorizontalOffset(newOffset);
            };
            this.animationTimer.Start();
        }

        /// <summary>
        /// Calculates the offset for the animation
        /// </summary>
        /// <param name="selectedIndex">The selected index</param>
        /// <returns>The offset</returns>
        private static double CalculateOffset(int selectedIndex)
        {
            // The offset is in item units. Index 5 gives 3.325, and indexes 0 and 1 give 0, so the
            // first items never scroll.
            return Math.Max(0, selectedIndex - 1.675);
        }

        /// <summary>
        /// Stops the animation timer.
        /// </summary>
        /// <param name="sender">The image grid.</param>
        /// <param name="e">Arguments</param>
        private void FilterStrip_OnManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            if (this.animationTimer != null)
            {
                // A user drag cancels the centring animation so it does not fight the finger.
                this.animationTimer.Stop();
                this.animationTimer = null;
            }
        }

        /// <summary>
        /// Hides the loading indicator.
        /// </summary>
        public void HideLoading()
        {
            // Hidden by opacity and made non-indeterminate so it stops animating.
            this.ImageLoadingProgressBar.Opacity = 0;
            this.ImageLoadingProgressBar.IsIndeterminate = false;
        }
    }
}
