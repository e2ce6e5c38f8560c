/*
 * Plain pair of a media id and its image URI.
 */
using System;

namespace Ralrazo.NewCore.Model
{
    public class LikePhoto
    {
        public string MediaId { get; set; }

        public Uri ImageUri { get; set; }
    }
}
