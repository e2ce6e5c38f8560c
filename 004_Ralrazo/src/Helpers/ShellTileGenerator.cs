/*
 * Fills the app's first live tile with up to nine recent feed photos. GenerateImages requests the
 * user feed and queues a download for the first large-enough image of each item. It waits only
 * until the feed callback has finished, not for the downloads. Each finished download saves its
 * photo to shared tile storage under the next free index and counts itself. When the number of
 * returned requests reaches the number of queued URLs, UpdateLiveTile builds a cycle tile from the
 * saved files, or from a default image when the feed was empty.
 */
using System;
using System.Net;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Phone.Shell;
using System.Linq;
using System.IO.IsolatedStorage;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore;
using Ralrazo.NewCore.API;
using Ralrazo.NewCore.ViewModels;
using System.IO;
using Ralrazo.NewCore.Logging;
using System.Threading.Tasks;
using System.Threading;

namespace Ralrazo.Helpers
{
    public class ShellTileGenerator
    {
        private readonly object imageRequestLock = new object();
        private readonly IRalrazoModel apiModel;
        private IQuery<ItemListResponse> feedLoader;
        /// <summary>
        /// Counts finished downloads, whether they succeeded or not; it is compared with
        /// photoUri.Count to detect the last one.
        /// </summary>
        private int imageRequestsReturned;
        /// <summary>
        /// Counts saved photos and also names the next file, so saved files are numbered 0, 1, 2
        /// and so on without gaps even when some downloads fail.
        /// </summary>
        private int imageRequestsSuccessful;
        private Collection<Uri> photoUri;

        public ShellTileGenerator(IRalrazoModel model)
        {
            this.apiModel = model;
        }

        public async Task GenerateImages()
        {
            // Counters and the URL list are reset at the start of each run, so this run's
            // completions are compared against its own URLs.
            this.imageRequestsSuccessful = this.imageRequestsReturned = 0;
            // Set by the feed callback on every path; the background task blocks on it, so the
            // awaited task completes only after the callback has run.
            var barrier = new ManualResetEvent(false);
            this.photoUri = new Collection<Uri>();
            this.feedLoader = this.apiModel.GetUserFeed();
            await Task.Run(() =>
            {
                this.feedLoader.Execute(null,
                    (response, e) =>
                    {
                        lock (this.feedLoader)
                        {
                            if (e != null || response == null || !response.IsValid)
                            {
                                Logger.Error("Server error not handled", "GenerateImages");
                                Logger.Warning("No data received", "GenerateImages");
                                barrier.Set();
                                return;
                            }

                            if (response.ResultCount == 0)
                            {
                                // An empty feed still updates the tile: with no URLs,
                                // UpdateLiveTile shows the default small image.
                                Task.Run(() => this.UpdateLiveTile());
                                barrier.Set();
                                return;
                            }

                            for (int i = 0; i < response.Items.Count; i++)
                            {
                                FeedItem item = response.Items[i];
                                if (item.Images.Count > 0)
                                {
                                    // Index of the URL about to be added, copied for each item so
                                    // each queued download reads its own entry rather than a later
                                    // one.
                                    var tempI = this.photoUri.Count;
                                    Uri imageUrl = null;

                                    foreach (ImageVersion version in item.Images)
                                    {
                                        // Takes the first version at least 612 wide; if none is, the
                                        // item is skipped, as it has nothing to download.
                                        if (version.Width >= 612)
                                        {
                                            imageUrl = new Uri(version.ImageUrl, UriKind.Absolute);
                                            break;
                                        }
                                    }

                                    if (imageUrl == null)
                                    {
                                        continue;
                                    }

                                    this.photoUri.Add(imageUrl);

                                    Task.Run(() =>
                                    {
                                        if (this.photoUri[tempI] != null)
                                        {
                                            this.DownloadImage(this.photoUri[tempI].ToString());
                                        }
                                    });
                                }

                                // Stops after nine URLs, matching the nine cycle images the tile
                                // uses at most.
                                if (this.photoUri.Count >= 9)
                                {
                                    break;
                                }
                            }

                            Logger.Info(string.Format("current photoURI count {0}", this.photoUri.Count),
                                "GenerateImages");
                        }

                        barrier.Set();
                    },
                    CacheAndCallbackBehaviour.IgnoreCache);

                barrier.WaitOne();
            });
        }

        private void UpdateLiveTile()
        {
            // Updates the tile when at least one photo was saved, or when there were no photos at
            // all; if URLs were queued but every download failed, the tile is left unchanged.
            if ((this.photoUri.Count > 0 && this.imageRequestsSuccessful > 0) || this.photoUri.Count == 0)
            {
                ShellTile tile = ShellTile.ActiveTiles.FirstOrDefault();

                var tileData = new CycleTileData()
                {
                    Title = "Ralrazo BETA",
                    SmallBackgroundImage = new Uri("/Assets/Tiles/FlipCycleTileSmall.png", UriKind.Relative)
                };

                var cycleImages = new List<Uri>();

                if (this.photoUri.Count == 0)
                {
                    cycleImages.Add(new Uri("/Assets/Tiles/FlipCycleTileSmall.png", UriKind.Relative));
                }
                else
                {
                    // For example, with 9 URLs and 7 successful downloads, the tile cycles through
                    // Ralrazo_0 to Ralrazo_6.
                    for (int i = 0; i < this.imageRequestsSuccessful && i < 9; i++)
                    {
                        cycleImages.Add(new Uri(string.Format("isostore:/Shared/ShellContent/Ralrazo_{0}.jpg", i)));
                    }
                }

                tileData.CycleImages = cycleImages.AsEnumerable<Uri>();
                tile.Update(tileData);
            }
        }

        private void DownloadImage(string url)
        {
            var webClient = new WebClient();
            webClient.OpenReadCompleted += this.WebClientOpenReadCompleted;
            webClient.OpenReadAsync(new Uri(url));
        }

        private void WebClientOpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            // Completions can arrive at the same time; the lock keeps the file index and both
            // counters consistent.
            lock (this.imageRequestLock)
            {
                try
                {
                    if (e.Error == null && !e.Cancelled)
                    {
                        string filePath = string.Format("/Shared/ShellContent/{0}.jpg",
                                                        string.Format("Ralrazo_{0}", this.imageRequestsSuccessful));

                        using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
                        {
                            // A file with this index left from an earlier run is deleted so that
                            // CreateNew can succeed.
                            if (file.FileExists(filePath))
                            {
                                file.DeleteFile(filePath);
                            }

                            using (var fileStream = new IsolatedStorageFileStream(filePath, FileMode.CreateNew, file))
                            {
                                var bytes = new byte[e.Result.Length];
                                e.Result.Read(bytes, 0, bytes.Length);
                                fileStream.Write(bytes, 0, bytes.Length);
                            }
                        }
                        this.imageRequestsSuccessful++;
                    }
                }
                finally
                {
                    // Runs in finally so failed or cancelled downloads still count toward the
                    // total; once the returned count reaches the number of queued URLs, the tile
                    // is refreshed.
                    this.imageRequestsReturned++;
                    if (this.imageRequestsReturned >= this.photoUri.Count)
                    {
                        Task.Run(() => this.UpdateLiveTile());
                    }
                }
            }
        }
    }
}
