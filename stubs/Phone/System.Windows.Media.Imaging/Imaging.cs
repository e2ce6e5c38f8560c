// Stand-in for the phone's System.Windows.Media.Imaging (and Microsoft.Phone.PictureDecoder): bitmaps
// decoded and encoded with StbImageSharp / StbImageWriteSharp. Pixels are ARGB ints as on the phone.
// Rendering a UI element is a plain image compositor, no renderer: it draws the Images the element is
// or holds, each bitmap scaled into its box, the boxes laid out as the element's sizes say (Grid
// cells, margins); text, shapes and brushes are not drawn.
// An https image comes through WebRequest, so the Host can send an outside host's picture to the
// server stand-in.
using System.IO;
using System.Linq;
using System.IO.IsolatedStorage;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Threading;
using StbImageSharp;
using StbImageWriteSharp;

namespace System.Windows.Media
{
    public abstract class ImageSource : DependencyObject
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public enum BitmapCreateOptions
    {
        None = 0,
        DelayCreation = 2,
        IgnoreImageCache = 8,
        BackgroundCreation = 16
    }

    public abstract class BitmapSource : ImageSource
    {
        private int[] pixels = new int[0];

        public int PixelWidth { get; private set; }

        public int PixelHeight { get; private set; }

        internal int[] PixelData
        {
            get { return pixels; }
        }

        public virtual void SetSource(Stream streamSource)
        {
            Decode(streamSource);
        }

        internal void SetPixels(int width, int height, int[] data)
        {
            PixelWidth = width;
            PixelHeight = height;
            pixels = data;
        }

        internal void Decode(Stream stream)
        {
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            ImageResult image = ImageResult.FromMemory(copy.ToArray(), StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            var data = new int[image.Width * image.Height];
            for (int i = 0; i < data.Length; i++)
            {
                int p = i * 4;
                // Pixels are stored straight, not premultiplied by alpha as Silverlight's
                // WriteableBitmap.Pixels are, so a half-transparent pixel keeps its full colour
                // channels here.
                data[i] = (image.Data[p + 3] << 24) | (image.Data[p] << 16) | (image.Data[p + 1] << 8) | image.Data[p + 2];
            }

            SetPixels(image.Width, image.Height, data);
        }
    }

    public sealed class BitmapImage : BitmapSource
    {
        private static readonly HttpClient Http = new HttpClient();
        private Uri uriSource;

        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        /// <summary>
        /// Stored but never read, so no option changes when or how the image loads. Its default
        /// here is None, whereas Silverlight defaults to DelayCreation.
        /// </summary>
        public BitmapCreateOptions CreateOptions { get; set; }

        /// <summary>Kept only; the image is decoded at its own size.</summary>
        public int DecodePixelWidth { get; set; }

        public int DecodePixelHeight { get; set; }

        public Uri UriSource
        {
            get
            {
                return uriSource;
            }

            set
            {
                uriSource = value;
                if (value != null)
                {
                    Load(value);
                }
            }
        }

        public event EventHandler<RoutedEventArgs> ImageOpened;

        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        public override void SetSource(Stream streamSource)
        {
            try
            {
                Decode(streamSource);
                Opened();
            }
            catch (Exception e)
            {
                Failed(e);
            }
        }

        /// <summary>http(s) images are downloaded; isostore: and app-relative paths read from files.</summary>
        private void Load(Uri uri)
        {
            if (uri.IsAbsoluteUri && uri.Scheme == "https")
            {
                LoadThroughWebRequest(uri);
                return;
            }

            if (uri.IsAbsoluteUri && (uri.Scheme == "http" || uri.Scheme == "https"))
            {
                Dispatcher.BeginOutsideWork();
                Task.Run(async () =>
                {
                    try
                    {
                        byte[] bytes = await Http.GetByteArrayAsync(uri);
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            if (uri == uriSource)
                            {
                                SetSource(new MemoryStream(bytes));
                            }
                        });
                    }
                    catch (Exception e)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() => Failed(e));
                    }
                    finally
                    {
                        Dispatcher.EndOutsideWork();
                    }
                });
                return;
            }

            string path = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.OriginalString;
            Stream stream = null;
            try
            {
                if (uri.IsAbsoluteUri && uri.Scheme == "isostore")
                {
                    using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        var bytes = new MemoryStream();
                        using (Stream file = store.OpenFile(path.TrimStart('/'), FileMode.Open, FileAccess.Read))
                        {
                            file.CopyTo(bytes);
                        }

                        bytes.Position = 0;
                        stream = bytes;
                    }
                }
                else
                {
                    Resources.StreamResourceInfo info = Application.GetResourceStream(new Uri(path, UriKind.Relative));
                    stream = info != null ? info.Stream : null;
                }
            }
            catch (Exception)
            {
                stream = null;
            }

            Stream found = stream;
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (found == null)
                {
                    Failed(new FileNotFoundException("Image not found: " + uri.OriginalString));
                }
                else
                {
                    using (found)
                    {
                        SetSource(found);
                    }
                }
            });
        }

        /// <summary>
        /// An https image comes through WebRequest, as the phone's own stack: the Host's prefixes apply
        /// (an outside host's picture reaches the server stand-in).
        /// </summary>
        private void LoadThroughWebRequest(Uri uri)
        {
            Dispatcher.BeginOutsideWork();
            Task.Run(() =>
            {
                try
                {
                    var bytes = new MemoryStream();
                    using (Net.WebResponse response = Net.WebRequest.Create(uri).GetResponse())
                    using (Stream body = response.GetResponseStream())
                    {
                        body.CopyTo(bytes);
                    }

                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        if (uri == uriSource)
                        {
                            bytes.Position = 0;
                            SetSource(bytes);
                        }
                    });
                }
                catch (Exception e)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() => Failed(e));
                }
                finally
                {
                    Dispatcher.EndOutsideWork();
                }
            });
        }

        private void Opened()
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (ImageOpened != null)
                {
                    ImageOpened(this, new RoutedEventArgs { OriginalSource = this });
                }
            });
        }

        private void Failed(Exception e)
        {
            if (ImageFailed != null)
            {
                ImageFailed(this, new ExceptionRoutedEventArgs(e) { OriginalSource = this });
            }
        }
    }

    public sealed class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            SetPixels(pixelWidth, pixelHeight, new int[pixelWidth * pixelHeight]);
        }

        public WriteableBitmap(BitmapSource source)
        {
            SetPixels(source.PixelWidth, source.PixelHeight, (int[])source.PixelData.Clone());
        }

        /// <summary>A bitmap of the element's size with the element rendered into it.</summary>
        public WriteableBitmap(UIElement element, Transform transform)
        {
            var framework = element as FrameworkElement;
            int width = framework != null ? (int)Math.Max(1, framework.ActualWidth) : 1;
            int height = framework != null ? (int)Math.Max(1, framework.ActualHeight) : 1;
            SetPixels(width, height, new int[width * height]);
            Render(element, transform);
        }

        public int[] Pixels
        {
            get { return PixelData; }
        }

        /// <summary>Draws each Image the element is or holds, in the element's box moved by the
        /// transform's scale and translation.</summary>
        public void Render(UIElement element, Transform transform)
        {
            var framework = element as FrameworkElement;
            if (framework != null)
            {
                Compose(framework, new Rect(0, 0, framework.ActualWidth, framework.ActualHeight), transform);
            }
        }

        private void Compose(FrameworkElement element, Rect box, Transform transform)
        {
            if (element.Visibility != Visibility.Visible)
            {
                return;
            }

            var image = element as Controls.Image;
            if (image != null)
            {
                Draw(image.Source as BitmapSource, image.Stretch, box, transform);
                return;
            }

            var grid = element as Controls.Grid;
            foreach (FrameworkElement child in element.ChildElements.OfType<FrameworkElement>())
            {
                Rect cell = grid != null ? grid.CellOf(child, new Size(box.Width, box.Height)) : new Rect(0, 0, box.Width, box.Height);
                Rect placed = child.Place(cell);
                Compose(child, new Rect(box.X + placed.X, box.Y + placed.Y, placed.Width, placed.Height), transform);
            }
        }

        /// <summary>The bitmap scaled into the box by its stretch, centred and cut to the box.</summary>
        private void Draw(BitmapSource bitmap, Stretch stretch, Rect box, Transform transform)
        {
            if (bitmap == null || bitmap.PixelWidth == 0 || bitmap.PixelHeight == 0)
            {
                return;
            }

            double scaleX = box.Width / bitmap.PixelWidth;
            double scaleY = box.Height / bitmap.PixelHeight;
            if (stretch != Stretch.Fill)
            {
                scaleX = scaleY = stretch == Stretch.None ? 1 : stretch == Stretch.Uniform ? Math.Min(scaleX, scaleY) : Math.Max(scaleX, scaleY);
            }

            double left = box.X + (box.Width - bitmap.PixelWidth * scaleX) / 2;
            double top = box.Y + (box.Height - bitmap.PixelHeight * scaleY) / 2;
            double zoomX = 1, zoomY = 1, moveX = 0, moveY = 0;
            var composite = transform as CompositeTransform;
            var scale = transform as ScaleTransform;
            var translate = transform as TranslateTransform;
            if (composite != null)
            {
                zoomX = composite.ScaleX;
                zoomY = composite.ScaleY;
                moveX = composite.CenterX * (1 - zoomX) + composite.TranslateX;
                moveY = composite.CenterY * (1 - zoomY) + composite.TranslateY;
            }
            else if (scale != null)
            {
                zoomX = scale.ScaleX;
                zoomY = scale.ScaleY;
                moveX = scale.CenterX * (1 - zoomX);
                moveY = scale.CenterY * (1 - zoomY);
            }
            else if (translate != null)
            {
                moveX = translate.X;
                moveY = translate.Y;
            }

            int[] target = PixelData;
            int[] source = bitmap.PixelData;
            int fromX = Math.Max(0, (int)Math.Floor(box.X * zoomX + moveX));
            int toX = Math.Min(PixelWidth, (int)Math.Ceiling(box.Right * zoomX + moveX));
            int fromY = Math.Max(0, (int)Math.Floor(box.Y * zoomY + moveY));
            int toY = Math.Min(PixelHeight, (int)Math.Ceiling(box.Bottom * zoomY + moveY));
            for (int y = fromY; y < toY; y++)
            {
                int sourceY = (int)Math.Floor(((y + 0.5 - moveY) / zoomY - top) / scaleY);
                for (int x = fromX; x < toX; x++)
                {
                    int sourceX = (int)Math.Floor(((x + 0.5 - moveX) / zoomX - left) / scaleX);
                    if (sourceX >= 0 && sourceX < bitmap.PixelWidth && sourceY >= 0 && sourceY < bitmap.PixelHeight)
                    {
                        // Each covered pixel is overwritten, alpha and all, where Silverlight's
                        // rendering blends translucent pixels over what lies below.
                        target[y * PixelWidth + x] = source[sourceY * bitmap.PixelWidth + sourceX];
                    }
                }
            }
        }

        /// <summary>
        /// Render writes into the pixels at once, so nothing is left to do here; in Silverlight,
        /// Render's output shows only after Invalidate.
        /// </summary>
        public void Invalidate()
        {
        }

        internal byte[] ToRgba(int width, int height)
        {
            var data = new byte[width * height * 4];
            int[] source = PixelData;
            for (int y = 0; y < height; y++)
            {
                int sy = PixelHeight == 0 ? 0 : y * PixelHeight / height;
                for (int x = 0; x < width; x++)
                {
                    int sx = PixelWidth == 0 ? 0 : x * PixelWidth / width;
                    int index = sy * PixelWidth + sx;
                    int pixel = index < source.Length ? source[index] : 0;
                    int p = (y * width + x) * 4;
                    data[p] = (byte)(pixel >> 16);
                    data[p + 1] = (byte)(pixel >> 8);
                    data[p + 2] = (byte)pixel;
                    data[p + 3] = (byte)(pixel >> 24);
                }
            }

            return data;
        }
    }

    public static class Extensions
    {
        /// <summary>Writes the bitmap as a JPEG scaled to the target size.</summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            targetWidth = Math.Max(1, targetWidth);
            targetHeight = Math.Max(1, targetHeight);
            byte[] rgba = bitmap.ToRgba(targetWidth, targetHeight);
            for (int p = 3; p < rgba.Length; p += 4)
            {
                rgba[p] = 255;
            }

            new ImageWriter().WriteJpg(rgba, targetWidth, targetHeight, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, targetStream, quality);
        }

        public static void LoadJpeg(this WriteableBitmap bitmap, Stream sourceStream)
        {
            bitmap.Decode(sourceStream);
        }
    }
}

namespace Microsoft.Phone
{
    using System;
    using System.IO;
    using System.Windows.Media.Imaging;

    public static class PictureDecoder
    {
        public static WriteableBitmap DecodeJpeg(Stream source)
        {
            var bitmap = new WriteableBitmap(1, 1);
            bitmap.LoadJpeg(source);
            return bitmap;
        }

        public static WriteableBitmap DecodeJpeg(Stream source, int maxPixelWidth, int maxPixelHeight)
        {
            WriteableBitmap bitmap = DecodeJpeg(source);
            if (bitmap.PixelWidth <= maxPixelWidth && bitmap.PixelHeight <= maxPixelHeight)
            {
                return bitmap;
            }

            double scale = Math.Min((double)maxPixelWidth / bitmap.PixelWidth, (double)maxPixelHeight / bitmap.PixelHeight);
            int width = Math.Max(1, (int)(bitmap.PixelWidth * scale));
            int height = Math.Max(1, (int)(bitmap.PixelHeight * scale));
            var scaled = new WriteableBitmap(width, height);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    scaled.Pixels[y * width + x] = bitmap.Pixels[(y * bitmap.PixelHeight / height) * bitmap.PixelWidth + x * bitmap.PixelWidth / width];
                }
            }

            return scaled;
        }
    }
}
