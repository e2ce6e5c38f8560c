/*
 * Device description nested in ConfigureMediaRequest; Order 0 to 3 fixes key order, and
 * android_version is an int written as a JSON number.
 */
using System.Runtime.Serialization;
namespace Ralrazo.NewCore
{
	[DataContract]
	public class Device
	{
		#region Public Fields

		[DataMember(Name = "manufacturer", Order=0)]
		public string Manufacturer { get; set; }
		[DataMember(Name = "model", Order = 1)]
		public string Model { get; set; }
		[DataMember(Name = "android_version", Order = 2)]
		public int Version { get; set; }
		[DataMember(Name = "android_release", Order = 3)]
		public string Release { get; set; }

		#endregion
	}
}
