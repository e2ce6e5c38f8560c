/*
 * Builds album data for picking pictures from the phone's media library. Initialize walks the
 * top-level albums under the root picture album and turns each into a PictureAlbumList of
 * PictureItem entries sorted newest first. AlbumNames is kept in the same order as PictureAlbums,
 * so an index chosen from the names selects the matching album in GetImageListAt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Xna.Framework.Media;

using Ralrazo.Common;
using Ralrazo.Models;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Contracts.Responses;
using Ralrazo.NewCore.ViewModels;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.Localization;


namespace Ralrazo.ViewModels
{
    public class GalleryViewModel : ViewModelBase
    {
        public List<PictureAlbumList> PictureAlbums { get; set; }
        
        private List<string> albumNames;
        public List<string> AlbumNames
        {
            get
            {
                return albumNames;
            }

            set
            {
                SetProperty(ref albumNames, value, "AlbumNames");
            }
        }

        public int DefaultAlbumIndex { get; set; }

        public void Initialize()
        {
            var pictureList = new List<PictureAlbumList>();
            var localAlbumNames = new List<string>();

            using (var mediaLibrary = new MediaLibrary())
            {
                var rootAlbum = mediaLibrary.RootPictureAlbum;
                foreach (var album in rootAlbum.Albums)
                {
                    // Camera Roll is matched by exact name and moved to the front. Example: albums
                    // Saved, Camera Roll, Sample come out as Camera Roll, Saved, Sample.
                    bool isCameraRoll = album.Name.Equals("Camera Roll");

                    PictureAlbumList pictureItem;
                    pictureItem = new PictureAlbumList()
                                      {
                                          Title = album.Name,
                                          ImageList = new List<PictureItem>()
                                      };
                    // Albums with no pictures are still listed, with an empty ImageList.
                    if (album.Pictures != null && album.Pictures.Count > 0)
                    {
                        foreach (Picture item in album.Pictures.OrderByDescending(x => x.Date))
                        {
                            pictureItem.ImageList.Add(CreatePictureItem(item));
                        }
                    }

                    if (isCameraRoll)
                    {
                        pictureList.Insert(0, pictureItem);
                        localAlbumNames.Insert(0, album.Name);
                    }
                    else
                    {
                        pictureList.Add(pictureItem);
                        localAlbumNames.Add(album.Name);
                    }
                }
            }

            PictureAlbums = pictureList;
            AlbumNames = localAlbumNames;
        }

        private PictureItem CreatePictureItem(Picture picture)
        {
            var pictureItem = new PictureItem
                                  {
                                      Picture = picture
                                  };

            return pictureItem;
        }

        /// <summary>
        /// Initialize must run first, because PictureAlbums is null until then; an index outside 0
        /// to Count-1 throws ArgumentOutOfRangeException.
        /// </summary>
        public IList GetImageListAt(int selectedIndex)
        {
            if (selectedIndex < 0 || selectedIndex >= PictureAlbums.Count)
            {
                throw new ArgumentOutOfRangeException("selectedIndex");
            }

            return PictureAlbums[selectedIndex].ImageList;
        }
    }

}
