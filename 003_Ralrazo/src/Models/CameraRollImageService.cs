using System;
using System.IO;
using Ralrazo.Helpers;

namespace Ralrazo.Models
{
    /// <summary>
    /// Saves the original of a photo taken in the app to the phone's camera roll.
    /// </summary>
    public class CameraRollImageService : IDisposable
    {
        private readonly MediaLibraryHelper mediaLibraryHelper = new MediaLibraryHelper();

        /// <summary>
        /// Saves the whole stream, from its start, under a new name.
        /// </summary>
        public void SetImage(Stream image)
        {
            image.Seek(0, SeekOrigin.Begin);
            this.mediaLibraryHelper.SavePictureToCameraRoll(string.Format("{0}_{1}", "RalrazoCapture", Guid.NewGuid()), image);
        }

        public void Dispose()
        {
            this.mediaLibraryHelper.Dispose();
        }
    }
}
