/*
 * Wraps a media-library Picture and exposes its thumbnail as a BitmapImage for display.
 */
using System;
using Microsoft.Xna.Framework.Media;
using System.Windows.Media.Imaging;
using Ralrazo.NewCore.Logging;

namespace Ralrazo.Models
{
    public class PictureItem
    {
        /// <summary>
        /// Builds a new BitmapImage on each read. It returns an empty image when Picture is null,
        /// or when reading the thumbnail throws InvalidOperationException, which is logged with the
        /// picture name and stack trace.
        /// </summary>
        public BitmapImage Bitmap
        {
            get
            {
                var currentImage = new BitmapImage();
                if (Picture == null)
                {
                    return currentImage;
                }
                try
                {
                    currentImage.SetSource(Picture.GetThumbnail());
                }
                catch(InvalidOperationException ex)
                {
                    Logger.Error("Unable to open a picture thumbnail. Picture name: " + Picture.Name);
                    Logger.Error(ex.StackTrace);
                }

                return currentImage;
            }
        }

        private Picture _picture;
        public Picture Picture
        {
            get
            {
                return _picture;
            }
            set
            {
                _picture = value;
            }
        }
    }
}
