/*
 * Holds a titled album: Title reads and writes folderName, and ImageList returns or replaces the
 * same List of PictureItem instance that it stores, with no copying and no null checks.
 */
using Ralrazo.Common;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Ralrazo.Models
{
    public class PictureAlbumList
    {
        private string folderName;
        private List<PictureItem> pictureList;
        public string Title {
            get
            {
                return folderName;
            }
            set
            {
                folderName = value;

            }
        }

        public List<PictureItem> ImageList
        {
            get
            {
                return pictureList;
            }
            set
            {
                pictureList = value;

            }
        }
    }
}
