/*
 * Loads one address into one Image control through a file cache in isolated storage. GetUrlRequest
 * picks the path: a cached file is read on a thread-pool thread, an uncached absolute address is
 * downloaded, saved as JPEG and shown, and a non-absolute address is loaded straight into a
 * BitmapImage. Each update of the control goes through its Dispatcher. For cached and downloaded
 * images it first checks that Cached.Source still holds this worker's address. IsCached and
 * GetIsoPath let other code find a cached file by the same naming.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Ralrazo.NewCore.Logging;

namespace Ralrazo.ImageCaching
{
    public class CachedImageWorker
    {
        private readonly Image control;
        private readonly Uri source;
        /// <summary>
        /// Kept in a field because BeginGetResponse gets null state, so OnHttpWebResponse reaches
        /// the request through it.
        /// </summary>
        private HttpWebRequest req;
        public CachedImageWorker(Uri location, Image control)
        {
            source = location;
            this.control = control;
            // The handler only logs the failure; it does not retry or clear the image.
            this.control.ImageFailed += Control_ImageFailed;

        }

        /// <summary>
        /// The name is hashed from the exact string given, while the worker hashes
        /// source.AbsoluteUri, so a caller must pass that form to find the same file.
        /// </summary>
        public static bool IsCached(string imagePath)
        {
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return storage.FileExists(GetCachedFilePath(imagePath));

            }
        }

        public static string GetIsoPath(string imagePath)
        {
            // Returns the cached file's path with an isostore:/ prefix, or an empty string when
            // there is no cached file.
            var isoPath = string.Empty;
            
            if (IsCached(imagePath))
            {
                
                return "isostore:/" + GetCachedFilePath(imagePath);
            }

            return isoPath;
        }

        public void GetUrlRequest()
        {
            if (source.IsAbsoluteUri)
            {
                var filePath = GetCachedFilePath(source.AbsoluteUri);

                var iso = IsolatedStorageFile.GetUserStoreForApplication();
                // The folders are made before any lookup or save, because creating a file in
                // isolated storage fails when its folder is missing.
                if (!iso.DirectoryExists("Shared"))
                {
                    iso.CreateDirectory("Shared");
                }
                if (!iso.DirectoryExists("Shared\\ShellContent"))
                {
                    iso.CreateDirectory("Shared\\ShellContent");
                }
                if (iso.FileExists(filePath))
                {
                    // A hit is read on a thread-pool thread so file I/O stays off the calling
                    // thread.
                    ThreadPool.QueueUserWorkItem(LoadFromDisk);
                    return;
                }
                req = (HttpWebRequest)(WebRequest.Create(source));
                Logger.Info(source.ToString());
                req.BeginGetResponse(OnHttpWebResponse, null);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(LoadFromAssembly);
            }
        }

        /// <summary>
        /// The file name comes from a hash of the string's characters plus the URL's extension, e.g.
        /// "Shared\ShellContent\cache.12345.png" when the hash is 12345 and the URL ends in ".png".
        /// The same URL gives the same name in every run of the app.
        /// </summary>
        private static string GetCachedFilePath(string sourcePath)
        {
            // The fold uses int arithmetic, e.g. "ab" gives (0*31+97)*31+98 = 3105. Long strings
            // wrap around in the default unchecked context, so the number can be negative, as in
            // cache.-42.jpg.
            var filePath = "Shared\\ShellContent\\cache." + sourcePath.Aggregate(0, (hash, c) => hash * 31 + c) + Path.GetExtension(sourcePath);

            Logger.Info(string.Format("\"{0}\" cached at \"{1}\"", sourcePath, filePath));

            return filePath;
        }

        private void LoadFromAssembly(Object state)
        {
            // BitmapImage has to be made on the UI thread, so the work item only schedules the
            // load through the Dispatcher.
            control.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    control.Source = new BitmapImage(source);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message);
                }
            });
        }

        private void LoadFromDisk(object parameter)
        {
            try
            {
                var filePath = GetCachedFilePath(source.AbsoluteUri);
                byte[] array;
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (IsolatedStorageFileStream stream = store.OpenFile(filePath, FileMode.Open, FileAccess.Read))
                    {
                        // The file is copied into memory so the store and stream are closed before
                        // the decode moves to the UI thread.
                        array = new byte[stream.Length];
                        stream.Read(array, 0, array.Length);
                    }
                }

                var ms = new MemoryStream(array);
                control.Dispatcher.BeginInvoke(delegate
                {

                    try
                    {
                        var result = new BitmapImage();
                        // A zero-length cache file, or an address the image no longer shows, leaves the
                        // current Source as it is.
                        if (ms.Length > 0 && Cached.GetSource(control) == source.OriginalString)
                        {
                            result.SetSource(ms);
                            control.Source = result;
                        }
                        // The memory stream is disposed after the decode, whether or not the
                        // picture was shown.
                        ms.Dispose();

                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex.Message);
                    }




                });
            }
            catch (Exception x)
            {
                Logger.Error(x.Message);
            }
        }

        private void OnHttpWebResponse(IAsyncResult result)
        {
            try
            {
                // This callback runs off the UI thread; the open response stream is handed to the
                // Dispatcher, where the decode and the save take place.
                var filePath = GetCachedFilePath(source.AbsoluteUri);
                var response = req.EndGetResponse(result);
                var imageStream = response.GetResponseStream();

                control.Dispatcher.BeginInvoke(delegate
                {
                    try
                    {
                        using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                        {
                            // The file may exist by now, for example saved by another worker for
                            // the same address; then the stored copy is shown and the download is
                            // not used.
                            if (!storage.FileExists(filePath))
                            {
                                Logger.Info("saving " + filePath);
                                // Decoded before the file is made, so an answer that is no image
                                // leaves no cache file that a later load would take for a hit.
                                var image = new BitmapImage();
                                image.SetSource(imageStream);
                                var bitmap = new WriteableBitmap(image);
                                using (IsolatedStorageFileStream file = storage.CreateFile(filePath))
                                {
                                    // Whatever the original format, the file holds a full-size
                                    // JPEG at quality 85, while its name keeps the address's
                                    // extension.
                                    bitmap.SaveJpeg(file, bitmap.PixelWidth, bitmap.PixelHeight, 0, 85);
                                    // An answer for an address the image no longer shows is stored
                                    // but not shown.
                                    if (Cached.GetSource(control) == source.OriginalString)
                                        control.Source = image;
                                }
                            }
                            else
                            {
                                using (IsolatedStorageFileStream file = storage.OpenFile(filePath, FileMode.Open, FileAccess.Read))
                                {
                                    var bit = new BitmapImage();
                                    bit.SetSource(file);
                                    if (Cached.GetSource(control) == source.OriginalString)
                                        control.Source = bit;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex.Message);
                    }
                });
            }
            catch (Exception ex)
            {
                // A failed request lands here from EndGetResponse, leaving the control's Source as
                // it was.
                Logger.Error(ex.Message);
            }
        }

        private void Control_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            Logger.Error("ImageFailed: " + e.ErrorException.Message);
        }
    }
}
