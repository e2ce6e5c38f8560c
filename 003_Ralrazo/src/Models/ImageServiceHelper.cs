/*
 * Loads a stream into a new BitmapImage and disposes the stream afterwards, so the caller must not
 * use it again.
 */
using System.IO;
using System.Windows.Media.Imaging;

namespace Ralrazo.Models
{
    public static class ImageServiceHelper
    {
        public static BitmapImage StreamToBitmapImage(Stream imageStream)
        {
            var bmpImage = new BitmapImage();
            using (imageStream)
            {
                // Seek needs a seekable stream; rewinding lets a stream that has already been read
                // still load from its start.
                imageStream.Seek(0, SeekOrigin.Begin);
                bmpImage.SetSource(imageStream);
            }
            return bmpImage;
        }
    }
}
