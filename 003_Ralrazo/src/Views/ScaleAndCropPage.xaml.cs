/*
 * Loads a photo, lets the user pinch-zoom and pan it inside a viewport, and on Done passes the
 * image bytes and the visible square's pixel coordinates on to the next step. The photo comes from
 * a temp file name, a media library token in a dictionary, or a FileId query value, and LoadImage
 * copies it into imageData and decodes it with its width capped. BeginScale, UpdateScale and
 * EndScale share the scale and midpoint fields, and the manipulation handlers drive them.
 * CheckButtonOnClick turns the viewport back into original-image pixels, hands the bytes to the
 * camera flow manager, stores them, and navigates to the edit page.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Collections.Specialized;
using Ralrazo.ImageProcessing;
using Ralrazo.Localization;
using Ralrazo.Models;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Logging;
using Ralrazo.NewCore.Utilities;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;
using Ralrazo.Utilities;
using Ralrazo.ViewModels;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.Media;
using Point = System.Windows.Point;

#endregion

namespace Ralrazo.Views
{
    public partial class ScaleAndCropPage : RalrazoPage
    {
        /// <summary>
        /// Keys of the dictionary parameter: OnPageNavigated reads the photo's media library token
        /// under PhotoLocation and the flow manager under CameraFlowManager.
        /// </summary>
        public static class PageParameters
        {
            public const string PhotoLocation = "image_location";
            public const string CameraFlowManager = "cfm";
            public const string Picture = "picture";
        }

        /// <summary>
        /// Images wider than this are decoded at this width, and largeImageScaleFactor records the
        /// ratio so crop coordinates can be mapped back to the full image.
        /// </summary>
        private const int MaximumDecodePixelWidth = 1500;
        /// <summary>
        /// Upper bound of the zoom, measured against decoded pixels.
        /// </summary>
        private const double MaxScale = 4;

        /// <summary>
        /// currentScale is the live zoom. previousScale is the zoom committed by the last EndScale,
        /// and the pinch's cumulative scale is multiplied onto it. minScale is set in LoadImage so
        /// the image always covers the viewport.
        /// </summary>
        private double currentScale = 1;
        private double largeImageScaleFactor = 1;
        private double minScale = 1;
        private double previousScale = 1;

        private bool allowBackNavigation = false;
        private byte[] imageData;
        /// <summary>
        /// Pinch centre as a fraction of the image size, from 0 to 1. UpdateScale uses it to keep
        /// that point under the fingers.
        /// </summary>
        private Point imageMidpoint;
        private bool imageProcessing;

        private bool scaleInProgress;
        /// <summary>
        /// Pinch centre in viewport coordinates, captured in BeginScale.
        /// </summary>
        private Point screenMidpoint;

        // Handlers of PropertyChanged
        private PropertyChangedEventHandler propertyChanged;

        /// <summary>
        /// Set to false whenever an image is loaded. The setter raises PropertyChanged.
        /// </summary>
        public bool AllowBackNavigation
        {
            get { return allowBackNavigation; }
            private set
            {
                allowBackNavigation = value;
                if (propertyChanged != null)
                    propertyChanged(this, new PropertyChangedEventArgs("AllowBackNavigation"));
            }
        }

        //services
        private CameraFlowManager cameraFlowManager;
        /// <summary>
        /// Reads temp images by name on arrival and writes the chosen image's bytes when Done is
        /// pressed.
        /// </summary>
        private readonly IImageStorageService imageStorageService;
        /// <summary>
        /// Kept so OnNavigatingFrom can close it. This holds for the temp-file and FileId paths;
        /// the dictionary path disposes its own stream.
        /// </summary>
        private Stream imageStream;

        public ScaleAndCropPage() : base(true)
        {
            InitializeComponent();
            if (ViewModel == null)
                ViewModel = new ScaleAndCropViewModel(this);
            imageStorageService = new IsolatedStorageImageService();
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler handler = propertyChanged;
                PropertyChangedEventHandler previousHandler;
                // This is a lock-free update. It retries if another thread replaced propertyChanged
                // between the read and the swap.
                do
                {
                    previousHandler = handler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler) Delegate.Combine(previousHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref propertyChanged, newHandler, previousHandler);
                }
                while (handler != previousHandler);
            }
            // Same compare-and-swap retry loop as add, but removing the handler.
            remove
            {
                PropertyChangedEventHandler handler = propertyChanged;
                PropertyChangedEventHandler previousHandler;
                do
                {
                    previousHandler = handler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler) Delegate.Remove(previousHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref propertyChanged, newHandler, previousHandler);
                }
                while (handler != previousHandler);
            }
        }

        #endregion

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);

            if (imageStream != null)
            {
                imageStream.Close();
            }
        }

        /// <summary>
        /// Accepts three shapes of parameter: a string names a temp image, a dictionary carries a
        /// media library token, and a NameValueCollection carries a FileId token. Any other value
        /// leaves location empty and loads nothing.
        /// </summary>
        protected override void OnPageNavigated(NavigationEventArgs e, object objectParam)
        {
            if (objectParam is string)
            {
                imageStream = imageStorageService.GetTempImageStream(objectParam as string);
                cameraFlowManager = CameraFlowManager.Instance;

                if (imageStream != null)
                    LoadImage(imageStream);

                AllowBackNavigation = false;
            }
            else
            {
                var input = objectParam as Dictionary<string, object>;
                var location = "";
                if (input != null)
                {
                    if (input.ContainsKey(PageParameters.PhotoLocation))
                    {
                        location = input[PageParameters.PhotoLocation] as string;
                        // Read only when PhotoLocation is present. Dictionary's indexer throws if
                        // the CameraFlowManager key is missing, and the as-cast gives null if the
                        // value has another type.
                        cameraFlowManager = input[PageParameters.CameraFlowManager] as CameraFlowManager;
                    }
                }
                else if (objectParam is NameValueCollection)
                {
                    var query = objectParam as NameValueCollection;
                    var photoId = query["FileId"];

                    // With no FileId nothing is loaded, so LoadImage never reaches EnableAppBar
                    // and the Done button keeps its disabled state.
                    if (photoId == null)
                        return;

                    MediaLibrary media = new MediaLibrary();
                    Picture pic = media.GetPictureFromToken(photoId);

                    imageStream = pic.GetImage();
                    cameraFlowManager = CameraFlowManager.Instance;

                    if (imageStream != null)
                        LoadImage(imageStream);

                    AllowBackNavigation = false;
                    return;
                }

                if (string.IsNullOrEmpty(location))
                    return;

                Logger.Info(location);
                // The using blocks dispose the picture stream after LoadImage. By then its bytes
                // are already copied into imageData.
                using (var media = new MediaLibrary())
                using (var pic = media.GetPictureFromToken(location))
                using (var pictureStream = pic.GetImage())
                {
                    if (pictureStream != null)
                        LoadImage(pictureStream);

                    AllowBackNavigation = false;
                }
            }
        }

        /// <summary>
        /// Stream.Read may return fewer bytes than asked, so the loop keeps reading until the
        /// buffer is full or a read returns zero.
        /// </summary>
        private void LoadImage(Stream stream)
        {
            imageData = new byte[stream.Length];
            var totalRead = 0;
            while (totalRead < imageData.Length)
            {
                var read = stream.Read(imageData, totalRead, imageData.Length - totalRead);
                if (read <= 0)
                    break;
                totalRead += read;
            }
            // Rewinds the stream, because the copy left it at the end and SetSource must read from
            // the start.
            stream.Seek(0, SeekOrigin.Begin);

            var sizeReader = new EncodedImageSizeReader();
            var originalSize = sizeReader.GetImageSize(imageData);
            var image = new BitmapImage { CreateOptions = BitmapCreateOptions.None };

            largeImageScaleFactor = 1;
            // Example: a 3000 px wide photo is decoded at 1500 px, giving largeImageScaleFactor
            // 2.0. Narrower photos keep factor 1.
            if (originalSize.Width > MaximumDecodePixelWidth)
            {
                image.DecodePixelWidth = MaximumDecodePixelWidth;
                largeImageScaleFactor = originalSize.Width / (double) MaximumDecodePixelWidth;
            }

            image.SetSource(stream);

            ChosenImage.Source = image;

            // Takes the larger of the two ratios so the image covers both viewport dimensions.
            // Example: a 480x800 viewport and a 1500x1000 image give max(0.32, 0.8) = 0.8.
            minScale = Math.Max(imageViewport.Width / image.PixelWidth, imageViewport.Height / image.PixelHeight);

            // set the initial scale
            scaleInProgress = true;
            UpdateScale(minScale);
            EndScale();

            // These are the overflow amounts, and halving them centres the image. Example:
            // 1500*0.8-480 = 720 gives origin x 360, and 1000*0.8-800 = 0 gives y 0.
            var viewportWidth = image.PixelWidth * minScale - imageViewport.Width;
            var viewportHeight = image.PixelHeight * minScale - imageViewport.Height;

            var viewportOrigin = new Point(viewportWidth/2, viewportHeight/2);
            imageViewport.SetViewportOrigin(viewportOrigin);
            ImageLoadingProgressBar.Opacity = 0;
            ImageLoadingProgressBar.IsIndeterminate = false;
            EnableAppBar();
        }

        /// <summary>
        /// center is in ChosenImage coordinates. It is stored both as a fraction of the image's
        /// size and as a point in the viewport.
        /// </summary>
        private void BeginScale(Point center)
        {
            scaleInProgress = true;
            imageMidpoint = new Point(center.X/ChosenImage.ActualWidth, center.Y/ChosenImage.ActualHeight);

            var t = ChosenImage.TransformToVisual(imageViewport);
            screenMidpoint = t.Transform(center);
        }

        private void UpdateScale(double scale)
        {
            if (!scaleInProgress)
                return;

            // Clamps to the range minScale to MaxScale. Example with previousScale 0.8: a pinch of
            // 2 gives 1.6, a pinch of 6 gives 4.8 clamped to 4, and a pinch of 0.5 gives 0.4
            // raised to 0.8.
            currentScale = Math.Min(MaxScale, Math.Max(previousScale*scale, minScale));

            var image = (BitmapImage) ChosenImage.Source;
            var width = Math.Round(image.PixelWidth*currentScale);
            var height = Math.Round(image.PixelHeight*currentScale);

            imageContainer.Width = width;
            imageContainer.Height = height;

            imageTransform.ScaleX = imageTransform.ScaleY = currentScale;

            imageViewport.Bounds = new Rect(0, 0, width + .01, height + .01);

            // Finds where the pinch point now sits in the resized image, then offsets by its
            // viewport position so it stays under the fingers.
            var center = new Point(width*imageMidpoint.X, height*imageMidpoint.Y);
            var origin = new Point(center.X - screenMidpoint.X, center.Y - screenMidpoint.Y);
            imageViewport.SetViewportOrigin(origin);
        }

        /// <summary>
        /// Commits the zoom so the next pinch's cumulative scale is multiplied onto it.
        /// </summary>
        private void EndScale()
        {
            previousScale = currentScale;
            scaleInProgress = false;
        }

        private void ImageViewport_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            EndScale();
        }

        private void ImageViewport_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // handle pinch
            if (e.PinchManipulation != null)
            {
                // The first pinch delta captures the centre. Later deltas only rescale, because
                // CumulativeScale is measured from the pinch's start.
                e.Handled = true;
                if (!scaleInProgress)
                    BeginScale(e.PinchManipulation.Original.Center);
                UpdateScale(e.PinchManipulation.CumulativeScale);
                return;
            }

            // A non-pinch delta such as a one-finger drag commits any running zoom and is left
            // unhandled so the viewport can pan.
            if (scaleInProgress)
                EndScale();
        }

        private void ImageViewport_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            EndScale();
        }

        /// <summary>
        /// Dividing by currentScale gives decoded pixels, and multiplying by largeImageScaleFactor
        /// gives original pixels. Example: X 720 at scale 0.8 is 900 decoded pixels, or 1800 with
        /// factor 2. The uint casts truncate fractions, and Length comes from the viewport width
        /// alone.
        /// </summary>
        private Viewport GetUiScaledViewport()
        {
            var viewport = new Viewport
                               {
                                   X = (uint) (imageViewport.Viewport.X/currentScale*largeImageScaleFactor),
                                   Y = (uint) (imageViewport.Viewport.Y/currentScale*largeImageScaleFactor),
                                   Length = (uint) (imageViewport.Viewport.Width/currentScale*largeImageScaleFactor),
                               };

            return viewport;
        }

        protected override void CreateApplicationBarItems()
        {
            ApplicationBar = new ApplicationBar
                                 {
                                     Mode = ApplicationBarMode.Default,
                                     Opacity = Common.Constants.ApplicationBarOpacity,
                                     IsVisible = true,
                                     IsMenuEnabled = false,
                                     BackgroundColor = Common.Constants.ApplicationBarBackgroundColor,
                                     ForegroundColor = Colors.White
                                 };

            var doneButton = CreateApplicationBarIconButton(StringLibrary.AppBar_Done, MultiResImageChooserUri.CheckUri);
            // Starts disabled. LoadImage calls EnableAppBar once an image is shown.
            doneButton.IsEnabled = false;
            doneButton.Click += CheckButtonOnClick;

            ApplicationBar.Buttons.Add(doneButton);
        }

        private async void CheckButtonOnClick(object sender, EventArgs eventArgs)
        {
            //notify we are waiting for response
            if (imageProcessing)
                return;
            // Blocks repeated taps while LoadImageAsync is awaited.
            imageProcessing = true;
            var viewport = GetUiScaledViewport();

            await cameraFlowManager.LoadImageAsync(imageData, GetUiScaledViewport());

            // Stores a copy of the bytes. The returned name and the original-pixel viewport are
            // handed to the edit page.
            var fileNameStr = imageStorageService.SetImage(new MemoryStream(imageData));
            EditPhotoPageParameters param = new EditPhotoPageParameters
                                                {
                                                    ViewportX = viewport.X,
                                                    ViewportY = viewport.Y,
                                                    ViewportLength = viewport.Length,
                                                    TempfileName = fileNameStr
                                                };

            imageProcessing = false;
            NavigateTo(NavigationUtility.GetNavigationUri(@"/views/editimagepage.xaml"), param);
        }
    }
}
