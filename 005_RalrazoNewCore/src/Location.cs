/*
 * Place data read from JSON: name, address, external ids, coordinates and key. Latitude and
 * longitude are plain doubles, so missing values read as 0.
 */
using System.Runtime.Serialization;
namespace Ralrazo.NewCore
{
	[DataContract]
	public class Location
	{

		#region Public Properties

		[DataMember(Name = "external_source")]
		public string ExternalSource { get; set; }
		[DataMember(Name = "name")]
		public string Name { get; set; }
		[DataMember(Name = "external_id")]
		public string ExternalId { get; set; }
		[DataMember(Name = "address")]
		public string Address { get; set; }
		[DataMember(Name = "lat")]
		public double Latitude { get; set; }
		[DataMember(Name = "pk")]
		public long Key { get; set; }
		[DataMember(Name = "lng")]
		public double Longitude { get; set; }
		[DataMember(Name = "foursquare_v2_id")]
		public string FoursquareId { get; set; }
		/// <summary>
		/// No DataMember here, so this value is never read from or written to JSON and is set only
		/// in code.
		/// </summary>
		public string FoursquareRequestId { get; set; }

		#endregion
	}
}
