/*
 * Builds a lock screen wallpaper from feed photos and gives it to the phone's lock screen.
 * GenerateLockScreen records the feed type and tag and checks that this app is the lock screen
 * provider, then passes control to a derived class's GenerateCustomLockScreen. That class loads
 * its XAML layout with LoadXamlElement and calls GetPhotos. Feed pages are fetched until enough
 * large photo URIs are collected, and the layout's images named Image0, Image1 and so on are
 * filled on the UI thread. When every image has opened, the layout is rendered to a JPEG in
 * isolated storage and set as the lock screen; Completion is resolved when a step stops early and
 * when the loaded images are cleared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ralrazo.Common.Phone;
using Ralrazo.Helpers;
using Ralrazo.NewCore;
using Ralrazo.NewCore.API;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Logging;
using Ralrazo.NewCore.Model;
using Microsoft.Phone.Info;
using Microsoft.Phone.Scheduler;
using Windows.Phone.System.UserProfile;

namespace Ralrazo.Common.Phone
{
    /// <summary>
    /// Holds the state of a single build run, so one instance serves one lock screen. Its
    /// Completion task can be resolved only once, because each TrySetResult after the first does
    /// nothing.
    /// </summary>
    public abstract class AbstractLockScreenImageGenerator
    {
        /// <summary>
        /// The number of images to create in a lock screen
        /// </summary>
        protected int NumberOfImagesToFetch = Constants.LockscreenImagesPerPage;

        /// <summary>
        /// Used to download the images to use in the lock screen
        /// </summary>
        protected readonly IRalrazoModel ApiModel;

        /// <summary>
        /// Layout that is rendered into the lock screen image. LoadXamlElement sets it and
        /// ClearMemory sets it to null, so it has to be loaded again before any later run.
        /// </summary>
        protected FrameworkElement LockScreenFrameworkElement;

        /// <summary>
        /// Counts the images that opened. CreateImages resets this count, and the count is compared
        /// against NumberOfImagesToFetch.
        /// </summary>
        private int imagesOpened;
        
        /// <summary>
        /// Counts the images that failed to load. The run ends when this count plus imagesOpened
        /// reaches NumberOfImagesToFetch.
        /// </summary>
        private int imagesFailed;

        /// <summary>
        /// URIs gathered across feed pages. A whole page is added before the count is checked, so
        /// this list can hold more or fewer entries than NumberOfImagesToFetch.
        /// </summary>
        private List<Uri> photoUris;

        /// <summary>
        /// Query object reused for every page request. PhotosReturned also locks on it.
        /// </summary>
        private IQuery<ItemListResponse> feedLoader;

        /// <summary>
        /// Tag with a leading '#'. It is assigned only for the Tag feed type.
        /// </summary>
        private string lockScreenParameters;

        /// <summary>
        /// Starts as true for each render and becomes false when the saved JPEG is smaller than the
        /// size threshold.
        /// </summary>
        private bool imageSuccessful;

        /// <summary>
        /// RunContinuationsAsynchronously stops code awaiting Completion from running inline inside
        /// whichever callback resolves it, such as an image event on the UI thread.
        /// </summary>
        private readonly TaskCompletionSource<bool> completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// Ends when the run has set the lock screen or has stopped without it.
        /// </summary>
        public Task Completion
        {
            get { return this.completion.Task; }
        }

        /// <summary>
        /// The type of lock screen
        /// </summary>
        protected LockScreenFeedType LockScreenFeedType { get; set; }


        /// <summary>
        /// This method contains the processes to build a custom lock screen image
        /// </summary>
        /// <param name="screenParameters">Any parameters that need to be passed in to draw the custom lock screen</param>
        protected abstract void GenerateCustomLockScreen(string screenParameters);

        /// <summary>
        /// Generates the lock screen. Can optionally also generate live tile images
        /// </summary>
        /// <param name="type">The feed type used to get the images, e.g. popular</param>
        /// <param name="param">Params used to help form any requests for images</param>
        public void GenerateLockScreen(LockScreenFeedType type, string param = null)
        {   
            //save the details
            this.LockScreenFeedType = type;
            
            //setup the requests needed
            if (type == LockScreenFeedType.Tag)
            {
                // Only the Tag type needs param. For every other type param is ignored.
                if (param == null)
                {
                    throw new ArgumentNullException("param", "you must pass in a hash tag to use this lockscreen type");
                }

                this.lockScreenParameters = param;
                // Normalises the tag, so "cats" becomes "#cats". GetPhotos removes the '#' again
                // before it queries.
                if (!this.lockScreenParameters.StartsWith("#"))
                {
                    this.lockScreenParameters = this.lockScreenParameters.Insert(0, "#");
                }
            }

            //check if lock screen provider is true
            if (this.CheckProviderFlag())
            {
                // Any photo fetching is started by the derived class from inside this call.
                this.GenerateCustomLockScreen(this.lockScreenParameters);
            }
            else
            {
                // When another app owns the lock screen, nothing is generated and the run ends at
                // once.
                this.completion.TrySetResult(true);
            }
        }

        protected AbstractLockScreenImageGenerator()
        {

        }

        /// <summary>
        /// The parameterless constructor above leaves ApiModel null. This constructor supplies the
        /// model that GetPhotos queries.
        /// </summary>
        protected AbstractLockScreenImageGenerator(IRalrazoModel apiModel)
        {
            this.ApiModel = apiModel;
        }

        /// <summary>
        /// Reads IsProvidedByCurrentApplication and writes a debug line only when it is false.
        /// </summary>
        protected bool CheckProviderFlag()
        {
            //default
            bool flag = false;

            flag = LockScreenManager.IsProvidedByCurrentApplication;

            System.Diagnostics.Debug.WriteLineIf(!flag, "LockScreenProviderFlag is not set to true");
            return flag;
        }

        /// <summary>
        /// Picks a query for the current feed type and starts the first network request, with
        /// PhotosReturned as the callback. With no signed-in user, the run ends without fetching
        /// anything.
        /// </summary>
        protected void GetPhotos()
        {
            this.photoUris = new List<Uri>();

            if ((this.ApiModel.GetCurrentUserInfo() != null))
            {
                switch (this.LockScreenFeedType)
                {
                    case LockScreenFeedType.Feed:
                        this.feedLoader = this.ApiModel.GetUserFeed();
                        break;

                    case LockScreenFeedType.Popular:
                        // For Popular, the query uses the current user's Key.
                        this.feedLoader = this.ApiModel.GetUserRecentMediaFeed(ApiModel.GetCurrentUserInfo().Key);
                        break;

                    case LockScreenFeedType.Tag:
                        //drop the hash if there is one
                        var hash = this.lockScreenParameters;
                        if (hash.StartsWith("#"))
                        {
                            hash = hash.Remove(0, 1);
                        }
                        
                        this.feedLoader = this.ApiModel.GetTagFeed(hash);
                        break;     
                }

                // Requests the first page. Every response, including later pages, arrives in
                // PhotosReturned.
                this.feedLoader.Execute(null, this.PhotosReturned, CacheAndCallbackBehaviour.NetworkOnly);
            }
            else
            {
                this.completion.TrySetResult(true);
            }
        }

        /// <summary>
        /// Parses out large photo uris, if there are enough photo uris, generate the templates
        /// otherwise, keep calling for more item feeds while more are available
        /// </summary>
        /// <param name="response">item feed</param>
        /// <param name="e">errors</param>
        private void PhotosReturned(ItemListResponse response, Exception e)
        {
            // Locking on the shared query serialises page callbacks that could otherwise overlap.
            lock (this.feedLoader)
            {
                // Any error, invalid response or empty page ends the whole run, even when earlier
                // pages already collected URIs.
                if(e != null || response == null || !response.IsValid || response.ResultCount == 0)
                {
                    //error handling
                    Logger.Error("Server error not handled", "PhotosReturned");
                    Logger.Warning("No data received", "PhotosReturned");
                    this.completion.TrySetResult(true);
                    return;
                }

                this.LoadImageUris(response.Items);

                // Example with 20 images needed: the first page yields 12 URIs and more pages are
                // available, so another page is requested. The second page adds 15, giving 27, so
                // image creation starts. If no more pages exist after 5 URIs, images are still
                // created and the URIs repeat.
                if (response.MoreAvailable && this.photoUris.Count < this.NumberOfImagesToFetch)
                {
                    this.feedLoader.Execute(null, this.PhotosReturned, CacheAndCallbackBehaviour.NetworkOnly);
                }
                else if (this.photoUris.Count > 0)
                {
                    // Moves off the callback thread; CreateImages then sends the image work to the
                    // UI thread itself.
                    Task.Run(() => this.CreateImages());
                }
                else
                {
                    // Reached when the pages had items but none had an image wide enough.
                    this.completion.TrySetResult(true);
                }
            }
        }

        private void CreateImages()
        {
            this.imagesOpened = 0;
            this.imagesFailed = 0;
            // BitmapImage objects and the visual tree must be touched on the UI thread, so the
            // whole loop runs there.
            InvokeActionOnUiThread(() => { for (var i = 0; i < this.NumberOfImagesToFetch; i++) { this.PrepareImage(i); } });
        }

        /// <summary>
        /// Fills the layout image named "Image" plus ordinal and hooks its load events. The
        /// counters are changed only by these handlers, which run on the UI thread.
        /// </summary>
        private void PrepareImage(int ordinal)
        {
            if (this.LockScreenFrameworkElement != null)
            {
                //get that image
                var image = this.LockScreenFrameworkElement.FindVisualChild("Image" + ordinal) as Image;

                if (image != null)
                {
                    // With CreateOptions set to None, the bitmap starts downloading as soon as
                    // UriSource is set rather than being delayed.
                    var photo = new BitmapImage { CreateOptions = BitmapCreateOptions.None };
                    photo.ImageFailed += (s, e) =>
                                        {
                                            this.imagesFailed++;
                                            Logger.Warning("Image open failed", "PrepareImage");
                                            // When every slot has either failed or opened, the
                                            // images are released and the run ends.
                                            if ((this.imagesFailed + this.imagesOpened) == this.NumberOfImagesToFetch)
                                            {
                                                this.ClearMemory();
                                            }
                                        };
                    photo.ImageOpened += (s, e) =>
                                            {
                                                this.imagesOpened++;
                                                // Rendering happens only if every image opened. A
                                                // single failure skips the render, but cleanup still
                                                // runs.
                                                if (this.imagesOpened == this.NumberOfImagesToFetch)
                                                {
                                                    this.BuildTemplate();
                                                }
                                                if ((this.imagesFailed + this.imagesOpened) == this.NumberOfImagesToFetch)
                                                {
                                                    this.ClearMemory();
                                                }
                                            };

                    // Cycles through the URIs when there are fewer URIs than slots. For example,
                    // with 7 URIs, slot 9 uses 9 % 7 = 2, which is the third URI.
                    photo.UriSource = this.photoUris[ordinal % this.photoUris.Count];
                    image.Source = photo;
                }
            }
        }

        /// <summary>
        /// Releases the images and the layout, then resolves Completion. This is the final step of
        /// a run that reached image loading.
        /// </summary>
        private void ClearMemory()
        {
            this.ClearImages();
            this.LockScreenFrameworkElement = null;
            this.completion.TrySetResult(true);
        }

        /// <summary>
        /// Renders the filled layout to a timestamped JPEG, replacing older files in the folder,
        /// and sets it as the lock screen if the file is large enough. Any exception is logged and
        /// swallowed, so the caller's ClearMemory still runs.
        /// </summary>
        private void BuildTemplate()
        {
            try
            {
                this.imageSuccessful = true;

                //elements scale with screen ratio
                var scale = ResolutionHelper.CurrentScale;
                // The height gains 53 units only at the HD720p resolution.
                var resolutionOffset = (ResolutionHelper.CurrentResolution == Resolutions.HD720p ? 53 : 0);
                // Example at scale 1.5 with HD720p: the height is ceil(853 × 1.5) = 1280 and the
                // width is ceil(480 × 1.5) = 720.
                var imageHeight = Math.Ceiling((800 + resolutionOffset) * scale);
                var imageWidth = Math.Ceiling(480 * scale);

                // The element is not in the visual tree, so it must be measured and arranged here.
                // Without this, it has no size for rendering or for DesiredSize.
                this.LockScreenFrameworkElement.Measure(new Size(imageWidth, imageHeight));
                this.LockScreenFrameworkElement.Arrange(new Rect(new Point(0, 0), new Size(imageWidth, imageHeight)));

                //create a file name
                var fileName = Constants.LockScreenImagesFolderName + "/" + DateTime.Now.Ticks + ".jpg";

                //draw it to disk
                using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!iso.DirectoryExists(Constants.LockScreenImagesFolderName))
                    {
                        iso.CreateDirectory(Constants.LockScreenImagesFolderName);
                    }

                    // Deletes every earlier file first, so the folder only ever holds the image
                    // being written.
                    var oldFiles = iso.GetFileNames(String.Format("{0}/*", Constants.LockScreenImagesFolderName));
                    foreach (var oldFile in oldFiles)
                    {
                        iso.DeleteFile(Path.Combine(Constants.LockScreenImagesFolderName, oldFile));
                    }

                    using (var isoStream = iso.OpenFile(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
                    {
                        var bitmapPicture = new WriteableBitmap(this.LockScreenFrameworkElement, new CompositeTransform());
                        bitmapPicture.Render(this.LockScreenFrameworkElement, null);
                        bitmapPicture.Invalidate();

                        // Saves at the measured size with orientation 0 and quality 100.
                        bitmapPicture.SaveJpeg(isoStream,
                                 (int)this.LockScreenFrameworkElement.DesiredSize.Width,
                                 (int)this.LockScreenFrameworkElement.DesiredSize.Height,
                                 0,
                                 100);
                        // The images are released as soon as they are drawn into the bitmap.
                        this.ClearImages();

                        bitmapPicture = null;

                        // The minimum size grows with the square of the scale: at scale 1.5 it is
                        // 110000 × 2.25 = 247500 bytes. A smaller file is deleted and the lock
                        // screen is left unchanged.
                        var requiredByteSize = 110000 * Math.Pow(ResolutionHelper.CurrentScale, 2);
                        if (isoStream.Length < requiredByteSize)
                            this.imageSuccessful = false;
                    }

                    if (this.imageSuccessful)
                    {
                        this.SetLockScreenImage(fileName);
                    }
                    else
                    {
                        iso.DeleteFile(fileName);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, "BuildTemplate");
            }
        }

        /// <summary>
        /// Checks the provider flag again, since it may have changed while the images were loading.
        /// </summary>
        private void SetLockScreenImage(string fileName)
        {
            //double check our flag
            var correctApp = LockScreenManager.IsProvidedByCurrentApplication;
            
            if (correctApp)
            {
                //construct the uri - accepts ms-appdata:/// and ms-appx:///local/ prefix for isostore
                Uri lockScreenImage = new Uri(string.Format("ms-appdata:///local/{0}", fileName), UriKind.Absolute);

                //debug
                Logger.Info(String.Format("{0} LockScreenImageGenerator.SetLockScreenImage setting a new lock screen {1}",
                    Thread.CurrentThread.ManagedThreadId, lockScreenImage.OriginalString), "SetLockScreenImage");

                //set the lock screen image if this application is allowed to update the lock screen
                try
                {
                    LockScreen.SetImageUri(lockScreenImage);
                }
                catch (FileNotFoundException)
                {
                    Logger.Error("Lock screen image failed to set - file not found", "SetLockScreenImage");
                }
            }


        }

        /// <summary>
        /// Walks Image0, Image1 and so on until a name is not found, detaching each bitmap's source
        /// so its memory can be released.
        /// </summary>
        private void ClearImages()
        {
            for (var i = 0; ; i++)
            {
                var photo = this.LockScreenFrameworkElement.FindVisualChild("Image" + i) as Image;

                if (photo == null) break;

                var source = (BitmapImage)photo.Source;

                if (source != null)
                {
                    source.UriSource = null;
                    source = null; 
                    photo.Source = null;
                }
            }
        }

        /// <summary>
        /// Adds at most one URI per feed item.
        /// </summary>
        private void LoadImageUris(IEnumerable<FeedItem> items)
        {
            foreach (var item in items)
            {
                this.LoadLargeImageUris(item);
            }
        }

        /// <summary>
        /// Takes the first listed size whose Width is 612 or more. An item with no such size adds
        /// nothing.
        /// </summary>
        private void LoadLargeImageUris(FeedItem item)
        {
            if (item.Images.Count > 0)
            {
                foreach (var imageSize in item.Images)
                {
                    //search for a photo that is at least as large as the phone width
                    if (imageSize.Width >= 612)
                    {
                        this.photoUris.Add(new Uri(imageSize.ImageUrl, UriKind.RelativeOrAbsolute));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// If the XAML root is not a FrameworkElement, the result is null, and PrepareImage then
        /// fills nothing.
        /// </summary>
        protected void LoadXamlElement(string xamlString)
        {
            this.LockScreenFrameworkElement = XamlReader.Load(xamlString) as FrameworkElement;
        }

        /// <summary>
        /// Runs the action synchronously when already on the UI thread. Otherwise BeginInvoke
        /// queues it and returns before it runs.
        /// </summary>
        protected void InvokeActionOnUiThread(Action action)
        {
            if (Deployment.Current.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Deployment.Current.Dispatcher.BeginInvoke(action);
            }
        }
    }
}
