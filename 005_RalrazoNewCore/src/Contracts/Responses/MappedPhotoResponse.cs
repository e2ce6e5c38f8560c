/*
 * Geotagged media for a map, listed under "geo_media". Each entry has its media id, its display,
 * low-resolution and thumbnail URLs, and its coordinates.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using Ralrazo.NewCore.Contracts.DTOs;

namespace Ralrazo.NewCore.Contracts.Responses
{
    [DataContract]
    public class MappedPhotoResponse : ResponseBase
    { 
        [DataMember(Name = "geo_media")]
        public List<GeoMedia> GeoMediaList { get; set; }
    }

    [DataContract]
    public class GeoMedia
    {
        [DataMember(Name = "media_id")]
        public string MediaId { get; set; }

        [DataMember(Name = "display_url")]
        public string DisplayUrl { get; set; }

        [DataMember(Name = "low_res_url")]
        public string LowResUrl { get; set; }

        /// <summary>
        /// Short "lat"/"lng" keys map to the longer property names; absent coordinates read as 0.
        /// </summary>
        [DataMember(Name = "lat")]
        public double Latitude { get; set; }

        [DataMember(Name = "lng")]
        public double Longitude { get; set; }

        [DataMember(Name = "thumbnail")]
        public string Thumbnail { get; set; }
    }
}
