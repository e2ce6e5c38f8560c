/*
 * Source width and height, nested as extra in ConfigureMediaRequest and written in that order as
 * JSON numbers.
 */
using System.Runtime.Serialization;

namespace Ralrazo.NewCore
{
	[DataContract]
	public class Extra
	{
		#region Public Fields

		[DataMember(Name = "source_width", Order = 0)]
		public int SourceWidth { get; set; }
		[DataMember(Name = "source_height", Order = 1)]
		public int SourceHeight { get; set; }

		#endregion
	}
}
