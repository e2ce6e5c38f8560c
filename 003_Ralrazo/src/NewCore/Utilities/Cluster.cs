/*
 * Groups GeoMedia items into a serializable cluster that keeps a center point and a bounding box
 * of their coordinates. Items should be added through AddGeoMedia so that the box keeps pace with
 * the list, and DistanceToPoint measures how far a coordinate lies from the center.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ralrazo.NewCore.Contracts.Responses;

namespace Ralrazo.NewCore.Utilities
{
    [DataContract]
    public class Cluster
    {
        /// <summary>
        /// This list is public and mutable; adding to it directly skips the boundary updates in
        /// AddGeoMedia.
        /// </summary>
        [DataMember]
        public List<GeoMedia> GeoMediaList;
        // Center point of the cluster
        [DataMember]
        public double Latitude;
        [DataMember]
        public double Longitude;
        // Boundaries of cluster
        [DataMember]
        public double MinLatitude;
        [DataMember]
        public double MaxLatitude;
        [DataMember]
        public double MinLongitude;
        [DataMember]
        public double MaxLongitude;

        public Cluster()
        {
            GeoMediaList = new List<GeoMedia>();
        }

        /// <summary>
        /// Appends the item and widens the box: after points at latitude 10 and then 4, MinLatitude
        /// is 4 and MaxLatitude is 10.
        /// </summary>
        public void AddGeoMedia(GeoMedia geoMedia)
        {
            GeoMediaList.Add(geoMedia);
            // If we're the first one, initialize the center and boundaries
            if (GeoMediaList.Count == 1)
            {
                // The center comes from the first item only and stays there as more items are
                // added.
                Latitude = geoMedia.Latitude;
                Longitude = geoMedia.Longitude;

                MinLatitude = geoMedia.Latitude;
                MaxLatitude = geoMedia.Latitude;
                MinLongitude = geoMedia.Longitude;
                MaxLongitude = geoMedia.Longitude;
            }
            else
            {
                // Modify boundaries that we've surpassed
                if (geoMedia.Latitude < MinLatitude)
                {
                    MinLatitude = geoMedia.Latitude;
                }
                if (geoMedia.Latitude > MaxLatitude)
                {
                    MaxLatitude = geoMedia.Latitude;
                }
                if (geoMedia.Longitude < MinLongitude)
                {
                    MinLongitude = geoMedia.Longitude;
                }
                if (geoMedia.Longitude > MaxLongitude)
                {
                    MaxLongitude = geoMedia.Longitude;
                }
            }

            // The center (Latitude/Longitude) is not recalculated here
        }

        /// <summary>
        /// Returns a planar distance in degrees, not a great-circle distance.
        /// </summary>
        public double DistanceToPoint(double latitude, double longitude)
        {
            double longDiff = System.Math.Abs(longitude - Longitude);
            // Takes the shorter way around the globe: longitudes 170 and -170 differ by 340, so 20
            // is used.
            longDiff = System.Math.Min(longDiff, 360 - longDiff);

            return System.Math.Sqrt(System.Math.Pow(latitude - Latitude, 2) + System.Math.Pow(longDiff, 2));
        }
    }
}
