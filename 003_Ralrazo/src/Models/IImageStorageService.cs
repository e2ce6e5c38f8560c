/*
 * Declares an image store contract. Writers take a stream or WriteableBitmap and return a string,
 * and readers take a file name and return bytes, a stream, a BitmapImage or a media-library
 * Picture. Rage-shake and temporary images have their own members, and the two temp removal calls
 * return a bool.
 */
using System.IO;
using System.Windows.Media.Imaging;
using Microsoft.Xna.Framework.Media;

namespace Ralrazo.Models
{
    public interface IImageStorageService
    {
        byte[] GetRageShakeImageAsByteArray(string fileName);
        Stream GetRageShakeImageStream(string fileName);
        string SetRageShakeImage(WriteableBitmap writeableBitmap);
        string SetRageShakeImage(Stream writeableBitmap);
        BitmapImage GetImage(string fileName);
        string ResizeImage(BitmapImage original);
        byte[] GetImageAsByteArray(string fileName);
        Stream GetImageStream(string fileName);
        Stream GetTempImageStream(string fileName);
        Picture GetImageAsPicture(string fileName);
        string SetImage(Stream image);
        string SetImage(WriteableBitmap writeableBitmap);
        string SetImage(Stream image, string uniqueId);
        string SetTempImage(Stream image);
        bool RemoveTempImages();
        bool RemoveTempImage(string filename);
    }
}
