// Stand-in for XNA's media library on the phone (Microsoft.Xna.Framework.Media): the pictures are the
// files of the store's "Pictures" folder, the one PhotoChooserTask reads (seeded with generated
// pictures when it has none). The files directly in that folder are the "Camera Roll" album, each
// sub-folder is an album of its own name ("Saved Pictures" is where SavePicture writes). A picture's
// token (GetPictureFromToken) is its path under "Pictures", e.g. "Picture0.jpg".
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Tasks;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class MediaLibrary : IDisposable
    {
        internal const string CameraRollName = "Camera Roll";

        internal const string SavedPicturesName = "Saved Pictures";

        /// <summary>Every picture of every album.</summary>
        public PictureCollection Pictures
        {
            get { return new PictureCollection(RootPictureAlbum.Albums.SelectMany(album => album.Pictures)); }
        }

        /// <summary>The album that holds the albums: the camera roll, then one per sub-folder.</summary>
        public PictureAlbum RootPictureAlbum
        {
            get
            {
                // Names() seeds the folder the first time it is read.
                var albums = new List<PictureAlbum>();
                albums.Add(new PictureAlbum(CameraRollName, GeneratedPictures.Names().Select(name => new Picture(name))));
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    foreach (string folder in store.GetDirectoryNames(GeneratedPictures.Folder + "/*").OrderBy(n => n, StringComparer.Ordinal))
                    {
                        IEnumerable<Picture> pictures = store.GetFileNames(GeneratedPictures.Folder + "/" + folder + "/*.jpg")
                            .OrderBy(n => n, StringComparer.Ordinal)
                            .Select(name => new Picture(folder + "/" + name))
                            .ToList();
                        albums.Add(new PictureAlbum(folder, pictures));
                    }
                }

                return new PictureAlbum(string.Empty, Enumerable.Empty<Picture>(), albums);
            }
        }

        public Picture GetPictureFromToken(string token)
        {
            GeneratedPictures.Names();
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (string.IsNullOrEmpty(token) || !store.FileExists(GeneratedPictures.Folder + "/" + token))
                {
                    throw new InvalidOperationException("No picture has the token " + token);
                }
            }

            return new Picture(token);
        }

        /// <summary>Saves the picture in the "Saved Pictures" album.</summary>
        public Picture SavePicture(string name, Stream source)
        {
            return Save(SavedPicturesName + "/" + name, source);
        }

        public Picture SavePictureToCameraRoll(string name, Stream source)
        {
            return Save(name, source);
        }

        public void Dispose()
        {
        }

        private static Picture Save(string token, Stream source)
        {
            if (!token.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase))
            {
                token += ".jpg";
            }

            GeneratedPictures.Names();
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                string path = GeneratedPictures.Folder + "/" + token;
                string folder = Path.GetDirectoryName(path);
                if (!store.DirectoryExists(folder))
                {
                    store.CreateDirectory(folder);
                }

                using (Stream file = store.CreateFile(path))
                {
                    source.CopyTo(file);
                }
            }

            return new Picture(token);
        }
    }

    public sealed class PictureAlbum
    {
        internal PictureAlbum(string name, IEnumerable<Picture> pictures)
            : this(name, pictures, Enumerable.Empty<PictureAlbum>())
        {
        }

        internal PictureAlbum(string name, IEnumerable<Picture> pictures, IEnumerable<PictureAlbum> albums)
        {
            Name = name;
            Pictures = new PictureCollection(pictures);
            Albums = new PictureAlbumCollection(albums);
        }

        public string Name { get; private set; }

        public PictureCollection Pictures { get; private set; }

        public PictureAlbumCollection Albums { get; private set; }
    }

    public sealed class PictureAlbumCollection : IEnumerable<PictureAlbum>
    {
        private readonly List<PictureAlbum> albums;

        internal PictureAlbumCollection(IEnumerable<PictureAlbum> albums)
        {
            this.albums = albums.ToList();
        }

        public int Count
        {
            get { return albums.Count; }
        }

        public IEnumerator<PictureAlbum> GetEnumerator()
        {
            return albums.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class PictureCollection : IEnumerable<Picture>
    {
        private readonly List<Picture> pictures;

        internal PictureCollection(IEnumerable<Picture> pictures)
        {
            this.pictures = pictures.ToList();
        }

        public int Count
        {
            get { return pictures.Count; }
        }

        public IEnumerator<Picture> GetEnumerator()
        {
            return pictures.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A picture file of the library, read when its image or thumbnail is asked for.</summary>
    public sealed class Picture : IDisposable
    {
        private const int ThumbnailSize = 99;

        internal Picture(string token)
        {
            Token = token;
            Name = Path.GetFileName(token);
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                Date = store.GetCreationTime(FilePath).LocalDateTime;
            }
        }

        public string Name { get; private set; }

        public DateTime Date { get; private set; }

        /// <summary>The picture's path under the library folder.</summary>
        internal string Token { get; private set; }

        /// <summary>The picture's path in the store.</summary>
        internal string FilePath
        {
            get { return GeneratedPictures.Folder + "/" + Token; }
        }

        /// <summary>The JPEG file, in a seekable stream of its own.</summary>
        public Stream GetImage()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream file = store.OpenFile(FilePath, FileMode.Open, FileAccess.Read))
            {
                var copy = new MemoryStream();
                file.CopyTo(copy);
                copy.Position = 0;
                return copy;
            }
        }

        /// <summary>The picture scaled down to fit 99 x 99, as a JPEG.</summary>
        public Stream GetThumbnail()
        {
            WriteableBitmap bitmap;
            using (Stream image = GetImage())
            {
                bitmap = Microsoft.Phone.PictureDecoder.DecodeJpeg(image, ThumbnailSize, ThumbnailSize);
            }

            var thumbnail = new MemoryStream();
            bitmap.SaveJpeg(thumbnail, bitmap.PixelWidth, bitmap.PixelHeight, 0, 90);
            thumbnail.Position = 0;
            return thumbnail;
        }

        public void Dispose()
        {
        }
    }
}

namespace Microsoft.Xna.Framework.Media.PhoneExtensions
{
    public static class MediaLibraryExtensions
    {
        /// <summary>The picture's file: its path in the isolated store.</summary>
        public static string GetPath(this Picture picture)
        {
            return picture.FilePath;
        }
    }
}
