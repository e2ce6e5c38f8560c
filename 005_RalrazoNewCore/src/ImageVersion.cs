/*
 * One size of an image: its link, width, height and a numeric type; VideoVersion has the same
 * shape for videos.
 */
using System.Runtime.Serialization;

namespace Ralrazo.NewCore
{
	[DataContract]
	public class ImageVersion
	{
		#region Public Properties

		[DataMember(Name = "url")]
		public string ImageUrl { get; set; }
		[DataMember(Name = "width")]
		public int Width { get; set; }
		[DataMember(Name = "type")]
		public int Type { get; set; }
		[DataMember(Name = "height")]
		public int Height { get; set; }

		#endregion
	}
}
