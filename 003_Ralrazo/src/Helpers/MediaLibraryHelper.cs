/*
 * Wraps an XNA MediaLibrary to save pictures to the phone's library or camera roll. After each
 * save it deletes a matching copy from isolated storage. Dispose releases the wrapped library.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using Ralrazo.NewCore.Logging;
using Microsoft.Xna.Framework.Media;

namespace Ralrazo.Helpers
{
    public class MediaLibraryHelper : IDisposable
    {
        private readonly Microsoft.Xna.Framework.Media.MediaLibrary internalLibrary;

        public MediaLibraryHelper()
        {
            internalLibrary = new Microsoft.Xna.Framework.Media.MediaLibrary();
        }

        public PictureCollection Pictures
        {
            get
            {
                return internalLibrary.Pictures;
            }
        }

        public void Dispose()
        {
            internalLibrary.Dispose();
        }

        public Picture SavePicture(string name, System.IO.Stream source)
        {
            Picture picture =  this.internalLibrary.SavePicture(name, source);
            // The copy is deleted only after the save returns; if the save throws, the file stays.
            DeleteFileCopy(name);
            return picture;
        }

        public Picture SavePictureToCameraRoll(string name, System.IO.Stream source)
        {
            // The camera roll save appends ".jpg" to the name, while SavePicture passes the name
            // unchanged.
            Picture picture = this.internalLibrary.SavePictureToCameraRoll(name + ".jpg", source);
            DeleteFileCopy(name);
            return picture;
        }

        private void DeleteFileCopy(string name)
        {
            // The storage name is derived from the picture name: "photo.1" becomes "photo_1.jpg",
            // and SavePicture with "img.jpg" targets "img_jpg.jpg".
            string fileName = name.Replace('.', '_');
            fileName += ".jpg";

            using (var isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isf.FileExists(fileName))
                {
                    // A failed delete is logged as a warning and swallowed, so the saved picture
                    // is still returned.
                    try
                    {
                        Logger.Info(string.Format("Deleting duplicate iso store file: {0}", fileName), "DeleteFileCopy");
                        isf.DeleteFile(fileName);
                    }
                    catch
                    {
                        Logger.Warning("Could not delete duplicate file", "DeleteFileCopy");
                    }
                }
            }
        }
    }
}
