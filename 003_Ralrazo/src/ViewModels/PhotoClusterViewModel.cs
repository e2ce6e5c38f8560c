/*
 * Wraps a map photo cluster for display, exposing the first media item's id, thumbnail and display
 * URL plus the cluster's item count as bindable properties.
 */
using Ralrazo.NewCore.Contracts.Responses;
using Ralrazo.NewCore.Utilities;
using Ralrazo.NewCore.ViewModels;

namespace Ralrazo.ViewModels
{
    public class PhotoClusterViewModel : ViewModelBase
    {
        public PhotoClusterViewModel(){}

        private int photoCount;
        public int PhotoCount
        {
            get { return photoCount; }
            set {SetProperty(ref photoCount, value);}
        }

        private string thumbnailUrl;
        public string ThumbnailUrl
        {
            get { return thumbnailUrl; }
            set { SetProperty(ref thumbnailUrl, value); }
        }

        private string mediaUrl;
        public string MediaUrl
        {
            get { return mediaUrl; }
            set { SetProperty(ref mediaUrl, value); }
        }

        private string mediaId;
        public string MediaId
        {
            get { return mediaId; }
            set { SetProperty(ref mediaId, value); }
        }

        public long Timestamp { get; set; }

        private Cluster cluster;
        public Cluster Cluster
        {
            get { return cluster; }
            // Setting Cluster fills the other properties from GeoMediaList[0], so the value must
            // be non-null with at least one entry; for a cluster of three items, PhotoCount
            // becomes 3 and the URLs come from the first item.
            set {
                MediaId = value.GeoMediaList[0].MediaId;
                ThumbnailUrl = value.GeoMediaList[0].Thumbnail;
                MediaUrl = value.GeoMediaList[0].DisplayUrl;
                PhotoCount = value.GeoMediaList.Count;
                cluster = value;
            }
        }
    }
}
