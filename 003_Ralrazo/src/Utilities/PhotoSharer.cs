/*
 * Shares a photo by loading it from a URI, re-encoding it as JPEG, saving the copy to the media
 * library and opening the share dialog on that file. SharePhoto only starts the load and returns,
 * so nothing is shared if ImageOpened never fires.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Ralrazo.Helpers;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.Media.PhoneExtensions;

namespace Ralrazo.Utilities
{
    public class PhotoSharer
    {
        public void SharePhoto(Uri photoUrl)
        {
            ShareMediaTask task = new ShareMediaTask();

            BitmapImage bmpImage;
            bmpImage = new BitmapImage(photoUrl);
            // None turns off delayed creation, so this image loads without being shown and raises
            // ImageOpened.
            bmpImage.CreateOptions = BitmapCreateOptions.None;
            bmpImage.ImageOpened += (o, e) =>
                                 {
                                     var bitmap = new WriteableBitmap((BitmapImage) o);
                                     // The capacity is a size hint of four bytes per pixel: 800 by
                                     // 600 gives 1,920,000 bytes.
                                     using (MemoryStream pictureStream = new MemoryStream(bitmap.PixelHeight*bitmap.PixelWidth*4))
                                     {
                                         bitmap.SaveJpeg(pictureStream, bitmap.PixelWidth, bitmap.PixelHeight, 0, 100);
                                         // Rewinding after the write lets SavePicture read the
                                         // JPEG from its first byte.
                                         pictureStream.Position = 0;

                                         using (MediaLibraryHelper mediaLibraryHelper = new MediaLibraryHelper())
                                         {
                                             var savedPicture = mediaLibraryHelper.SavePicture("shared_photo", pictureStream);

                                             task.FilePath = savedPicture.GetPath();
                                         }

                                         task.Show();
                                     }
                                 };
        }
    }
}
