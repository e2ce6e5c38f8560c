/*
 * Shapes a Foursquare venue search reply. It has a meta block with a status code and request id,
 * and a response block holding the venues, each with an id, name and location. Unlike most replies
 * here it does not derive from ResponseBase, so its status lives only in Meta.Code.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Ralrazo.NewCore.Contracts.Responses
{
    [DataContract]
    public class FoursquareResponse
    {
        [DataMember(Name = "response")]
        public LocationsResponse Response { get; set; }

        [DataMember(Name = "meta")]
        public FoursquareMeta Meta { get; set; }
    }

    [DataContract]
    public class FoursquareMeta
    {
        [DataMember(Name = "code")]
        public int Code { get; set; }

        [DataMember(Name = "requestId")]
        public string RequestId { get; set; }
    }

    [DataContract]
    public class LocationsResponse
    {
        [DataMember(Name = "venues")]
        public List<Venue> Venues { get; set; }
    }

    [DataContract]
    public class Venue
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "location")]
        public FoursquareLocation Location { get; set; }
    }

    [DataContract]
    public class FoursquareLocation
    {
        [DataMember(Name = "address")]
        public string Address { get; set; }

        /// <summary>
        /// Latitude and longitude are doubles, so a location without them reads as 0, 0.
        /// </summary>
        [DataMember(Name = "lat")]
        public double Lat { get; set; }

        [DataMember(Name = "lng")]
        public double Lng { get; set; }
    }
}
