/*
 * Stores and reads JPEG images in the application's isolated storage, giving captures, temporary
 * captures and rage-shake screenshots each their own file-name prefix and directory name. The
 * write methods generate or receive a name, create the target directory when it is missing, copy a
 * stream or encode a WriteableBitmap as JPEG, and return the bare file name; the matching read
 * methods take that name back and return an open stream or null. Every call opens its own store
 * handle, so no store state is kept between calls. ResizeImage crops and scales a bitmap to 480 by
 * 480 and saves it through SetImage. The static GetAllDirectories and GetAllFiles walk the store
 * recursively so the temp-removal methods can find files at any depth.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.IsolatedStorage;
using System.Windows.Media.Imaging;
using Microsoft.Xna.Framework.Media;
using System.Windows.Controls;
using System.Windows.Media;
using System.IO;
using System.Windows;
using Ralrazo.NewCore.Logging;

namespace Ralrazo.Models
{
    public class IsolatedStorageImageService : IImageStorageService
    {
        /// <summary>
        /// Name of the capture directory, which both bitmap- and stream-writing SetImage overloads
        /// create when missing.
        /// </summary>
        private readonly string photosDirectoryName = "RalrazoCaptures";
        /// <summary>
        /// Serves both as the rage-shake directory and as the prefix of rage-shake file names, so a
        /// saved file ends up as RageShake\RageShake_&lt;guid&gt;.jpg.
        /// </summary>
        private readonly string rageShakeDirectoryName = "RageShake";
        /// <summary>
        /// Temporary-capture directory; paths inside it are built with a forward slash, which is
        /// the form RemoveTempImage compares against.
        /// </summary>
        private readonly string tempPhotosDirectoryName = "TempRalrazoCaptures";

        public BitmapImage GetImage(string fileName)
        {
            return ImageServiceHelper.StreamToBitmapImage(GetImageStream(fileName));
        }

        /// <summary>
        /// Returns an open read stream for the named file, or null when the store holds no file
        /// under that name; the caller owns the stream and must dispose it.
        /// </summary>
        public System.IO.Stream GetImageStream(string fileName)
        {
            Stream stream = null;
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                var imagePath = String.Format("{0}\\{1}", this.photosDirectoryName, fileName);

                if (storage.FileExists(fileName))
                {
                    stream = storage.OpenFile(fileName, FileMode.Open);
                }
            }
            return stream;
        }

        /// <summary>
        /// Looks the name up inside the temporary directory, so it takes the bare name that
        /// SetTempImage returned; returns null when the file is absent.
        /// </summary>
        public System.IO.Stream GetTempImageStream(string fileName)
        {
            Stream stream = null;
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                var imagePath = String.Format("{0}/{1}", this.tempPhotosDirectoryName, fileName);

                if (storage.FileExists(imagePath))
                {
                    stream = storage.OpenFile(imagePath, FileMode.Open); 
                }
            }
            return stream;
        }

        /// <summary>
        /// Same lookup inside the rage-shake directory, taking the bare name that SetRageShakeImage
        /// returned.
        /// </summary>
        public System.IO.Stream GetRageShakeImageStream(string fileName)
        {
            Stream stream = null;
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                var imagePath = String.Format("{0}\\{1}", this.rageShakeDirectoryName, fileName);

                if (storage.FileExists(imagePath))
                {
                    stream = storage.OpenFile(imagePath, FileMode.Open);
                }
            }
            return stream;
        }

        public string SetImage(System.IO.Stream image)
        {          
            var fileName = String.Format("{0}_{1}.jpg", "RalrazoCapture", Guid.NewGuid());
            // Guid.NewGuid() avoids the possibility of name conflicts 
            // with file names saved in the image library. 

            using (var file = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // The capture directory is created when missing, while the file is created under
                // the bare name that is returned.
                if (!file.DirectoryExists(photosDirectoryName))
                {
                    file.CreateDirectory(photosDirectoryName);
                }

                if (!file.FileExists(fileName))
                {
                    using (var outStream = file.CreateFile(fileName))
                    {
                        byte[] chunkImage = new byte[4096];
                        int bytesRead = -1;
                        // Rewinding first writes the whole stream whatever its current position,
                        // so the input stream must support seeking.
                        image.Seek(0, SeekOrigin.Begin);
                        // Copies 4096 bytes at a time until Read returns 0; the last chunk writes
                        // only bytesRead bytes.
                        while ((bytesRead = image.Read(chunkImage, 0, chunkImage.Length)) > 0)
                        {
                            outStream.Write(chunkImage, 0, bytesRead);
                        }
                    }
                }
            }

            return fileName;
        }

        /// <summary>
        /// Copies the whole stream into the JPEG file named by the given id and returns that name.
        /// </summary>
        public string SetImage(System.IO.Stream image, string uniqueId)
        {
            // The caller's id takes the place of the GUID, so the same id always maps to the same
            // name; no directory is created and no existence check is made before CreateFile.
            var fileName = String.Format("{0}_{1}.jpg", "RalrazoCapture", uniqueId);
            using (var file = IsolatedStorageFile.GetUserStoreForApplication())
            using (var outStream = file.CreateFile(fileName))
            {
                image.Seek(0, SeekOrigin.Begin);
                image.CopyTo(outStream);
            }

            return fileName;
        }

        /// <summary>
        /// The picture of the phone's media library that has this name, or null.
        /// </summary>
        public Picture GetImageAsPicture(string fileName)
        {
            // Builds a new MediaLibrary on each call and scans its pictures for the first exact,
            // case-sensitive Name match.
            return new MediaLibrary().Pictures.FirstOrDefault(picture => picture.Name == fileName);
        }

        public string SetRageShakeImage(System.Windows.Media.Imaging.WriteableBitmap writeableBitmap)
        {
            var fileName = String.Format("{0}_{1}.jpg", this.rageShakeDirectoryName, Guid.NewGuid());
            // Guid.NewGuid() avoids the possibility of name conflicts 
            // with file names saved in the image library. 

            using (var file = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!file.DirectoryExists(this.rageShakeDirectoryName))
                {
                    file.CreateDirectory(this.rageShakeDirectoryName);
                }

                if (!file.FileExists(fileName))
                {
                    // The file is written inside the rage-shake directory, where
                    // GetRageShakeImageStream looks for the returned bare name.
                    var filepathName = string.Format("{0}\\{1}", this.rageShakeDirectoryName, fileName);
                    using (var outStream = file.CreateFile(filepathName))
                    {
                        // Encodes at the bitmap's full pixel size with orientation 0 and JPEG
                        // quality 100.
                        writeableBitmap.SaveJpeg(outStream, writeableBitmap.PixelWidth, writeableBitmap.PixelHeight, 0, 100);
                    }
                }
            }

            return fileName;
        }

        public string SetRageShakeImage(System.IO.Stream image)
        {
            return "";
        }

        /// <summary>
        /// Encodes the bitmap as a full-size, quality-100 JPEG under a new
        /// RalrazoCapture_&lt;guid&gt;.jpg name; ResizeImage saves its 480 by 480 result through
        /// this overload.
        /// </summary>
        public string SetImage(WriteableBitmap writeableBitmap)
        {
            var fileName = String.Format("{0}_{1}.jpg", "RalrazoCapture", Guid.NewGuid());
            // Guid.NewGuid() avoids the possibility of name conflicts 
            // with file names saved in the image library. 

            using (var file = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!file.DirectoryExists(this.photosDirectoryName))
                {
                    file.CreateDirectory(this.photosDirectoryName);
                }

                if (!file.FileExists(fileName))
                {
                    using (var outStream = file.CreateFile(fileName))
                    {
                        writeableBitmap.SaveJpeg(outStream,writeableBitmap.PixelWidth, writeableBitmap.PixelHeight, 0, 100);
                    }
                }
            }

            return fileName;
        }

        public byte[] GetImageAsByteArray(string fileName)
        {
            // If no file matches, GetImageStream returns null and the CopyTo call below throws
            // NullReferenceException.
            using (var imageStream = GetImageStream(fileName))
            {
                using (System.IO.MemoryStream memoryStream = new MemoryStream())
                {
                    // Buffers the whole file in memory, so the returned array holds every byte of
                    // the file.
                    imageStream.CopyTo(memoryStream);

                    return memoryStream.ToArray();
                }
            }
        }

        public byte[] GetRageShakeImageAsByteArray(string fileName)
        {
            // Same buffering as GetImageAsByteArray, but reading from the rage-shake directory.
            using (var imageStream = GetRageShakeImageStream(fileName))
            {
                using (System.IO.MemoryStream memoryStream = new MemoryStream())
                {
                    imageStream.CopyTo(memoryStream);

                    return memoryStream.ToArray();
                }
            }
        }

        public string SetTempImage(System.IO.Stream image)
        {
            // The TempRalrazoCapture prefix is what both removal methods search for with the
            // pattern TempRalrazoCapture*, so changing it would leave temporary files out of their
            // search.
            var fileName = String.Format("{0}_{1}.jpg", "TempRalrazoCapture", Guid.NewGuid());
            // Guid.NewGuid() avoids the possibility of name conflicts 
            // with file names saved in the image library. 

            using (var file = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!file.DirectoryExists(this.tempPhotosDirectoryName))
                {
                    file.CreateDirectory(this.tempPhotosDirectoryName);
                }

                if (!file.FileExists(fileName))
                {
                    // Written inside the temporary directory with a forward slash; only the bare
                    // name is returned, and GetTempImageStream and RemoveTempImage rebuild this
                    // same path from it.
                    var filepathName = string.Format("{0}/{1}", this.tempPhotosDirectoryName, fileName);
                    using (var outStream = file.CreateFile(filepathName))
                    {
                        byte[] chunkImage = new byte[4096];
                        int bytesRead = -1;
                        image.Seek(0, SeekOrigin.Begin);
                        while ((bytesRead = image.Read(chunkImage, 0, chunkImage.Length)) > 0)
                        {
                            outStream.Write(chunkImage, 0, bytesRead);
                        }
                    }
                }
            }

            return fileName;
        }

        /// <summary>
        /// Deletes every file matching TempRalrazoCapture* in the store root and in every
        /// directory. A file that fails to delete is logged and skipped, and the result is always
        /// true.
        /// </summary>
        public bool RemoveTempImages()
        {

            using (var file = IsolatedStorageFile.GetUserStoreForApplication())
            {

                // Without the temporary directory the method returns at once, even if matching
                // files exist elsewhere in the store.
                if (!file.DirectoryExists(this.tempPhotosDirectoryName))
                {
                    return true;
                }

                // Finds matches in the store root and in each directory at any depth; directory
                // matches come back as dir/name paths relative to the store.
                var files = GetAllFiles("TempRalrazoCapture*", file);
                if (files != null)
                {
                    foreach (var filename in files)
                    {
                        if (file.FileExists(filename))
                        {
                            try
                            {
                                file.DeleteFile(filename);
                            }
                            catch (IsolatedStorageException ex)
                            {
                                // Logging instead of rethrowing lets the loop go on to the
                                // remaining files.
                                Logger.Error("Unable to delete temporary file: " + filename + " Exception message: " + ex.Message);
                            }
                        }
                    }
                }
            }

            return true;

        }

        public bool RemoveTempImage(string filename)
        {

            // A null name is rejected before any storage access; a name with no match leaves the
            // store unchanged and still returns true.
            if (filename == null)
            {
                throw new ArgumentNullException("filename");
            }

            using (var file = IsolatedStorageFile.GetUserStoreForApplication())
            {

                if (!file.DirectoryExists(this.tempPhotosDirectoryName))
                {
                    return true;
                }

                var files = GetAllFiles("TempRalrazoCapture*", file);
                if (files != null)
                {
                    foreach (var fileName in files)
                    {
                        // Compares against the dir/name form GetAllFiles builds for the temporary
                        // directory, so filename must be the bare name SetTempImage returned;
                        // matches in the root or other directories are ignored.
                        if (fileName.Equals("TempRalrazoCaptures/" + filename))
                        {
                            if (file.FileExists(fileName))
                            {
                                try
                                {
                                    file.DeleteFile(fileName);
                                    // Stops after the first successful delete; if deletion throws,
                                    // the error is logged and the loop keeps scanning.
                                    break;
                                }
                                catch (IsolatedStorageException ex)
                                {
                                    Logger.Error("Unable to delete temporary file: " + fileName + " Exception message: " + ex.Message);
                                }
                            }
                        }
                    }
                }
            }

            return true;

        }

        /// <summary>
        /// Scales the image so its shorter side becomes 480 pixels, centres the longer side, crops
        /// to a 480 by 480 square, saves it as a JPEG and returns the new file name.
        /// </summary>
        public string ResizeImage(BitmapImage original)
        {
            var height = original.PixelHeight;
            var width = original.PixelWidth;

            var min = Math.Min(width, height);
            var max = Math.Max(width, height);

            // Example for 640x480: min 480, max 640, m = 480 * 640 / 480 = 640, scale 480 / min =
            // 1, TranslateX = (480 - 640) / 2 = -80. A square input gives scale 480 / min and no shift.
            var m = 480d * max / min;


            var original_image = new System.Windows.Controls.Image
            {
                Source = original,
                Width = original.PixelWidth,
                Height = original.PixelHeight
            };

            // rescale

            var transform = new CompositeTransform
            {
                ScaleX = 480d / min,
                ScaleY = 480d / min
            };


            // For 720 wide by 960 high: min 720, scale 480 / 720, m = 480 * 960 / 720 = 640, so
            // TranslateY = (480 - 640) / 2 = -80 and 80 pixels are cut from top and bottom.
            if (height < width)
            {
                transform.TranslateX = (480 - m) / 2;
            }
            else
            {
                transform.TranslateY = (480 - m) / 2;
            }

            
            var bitmap = new WriteableBitmap(480, 480);

            bitmap.Render(original_image, transform);
            // Invalidate is needed after Render for the rendered content to be drawn into the
            // bitmap.
            bitmap.Invalidate();

            // The pixels are copied into a fresh bitmap, and that copy is what SetImage encodes.
            var realBitmap = Clone(bitmap);

            var fileName = SetImage(realBitmap);

            return fileName;
        }

        /// <summary>
        /// Copies pixel by pixel into a new bitmap of the same size; both arrays hold PixelWidth *
        /// PixelHeight entries, so the indices line up.
        /// </summary>
        private static WriteableBitmap Clone(WriteableBitmap original)
        {
            //created the neww writable bbitmap
            var cloned = new WriteableBitmap(original.PixelWidth, original.PixelHeight);

            //run through pixels
            for (int i = 0; i < cloned.Pixels.Length; i++)
            {
                cloned.Pixels[i] = original.Pixels[i];
                
            }

            cloned.Invalidate();

            return cloned;
        }


        public static List<string> GetAllDirectories(string pattern, IsolatedStorageFile storeFile)
        {
            // The pattern's directory part, plus a slash when it is non-empty, is the prefix for
            // the recursive search patterns.
            string dirPath = Path.GetDirectoryName(pattern);
            if (dirPath != "") dirPath += "/";

            var dirs = new List<string>(storeFile.GetDirectoryNames(pattern));
            for (int i = 0, count = dirs.Count; i < count; i++)
            {
                string dir = dirs[i] + "/";
                var subdirs = GetAllDirectories(dirPath + dir + "*", storeFile);
                for (int j = 0; j < subdirs.Count; j++)
                    subdirs[j] = dir + subdirs[j];
                // Children go directly after their parent; advancing i and count by the inserted
                // count skips them, since the recursive call already expanded them.
                dirs.InsertRange(i + 1, subdirs);
                i += subdirs.Count;
                count += subdirs.Count;
            }
            return dirs;
        }

        /// <summary>
        /// Collects files matching the pattern's file-name part from the root and from every
        /// directory found by GetAllDirectories, prefixing directory results with dir/.
        /// </summary>
        public static List<string> GetAllFiles(string pattern, IsolatedStorageFile storeFile)
        {
            // Only the file-name part is reused for each directory, so a directory part in the
            // pattern affects just the first search.
            string filename = Path.GetFileName(pattern);
            var files = new List<string>(storeFile.GetFileNames(pattern));
            foreach (var dir in GetAllDirectories("*", storeFile))
            {
                foreach (var file in storeFile.GetFileNames(dir + "/" + filename))
                {
                    files.Add(dir + "/" + file);
                }
            }
            return files;
        }
    }
}
