/*
 * Status block with a numeric code and an error message and type; a missing code reads as 0.
 */
using System.Runtime.Serialization;

namespace Ralrazo.NewCore
{
	[DataContract]
	public class Meta
	{
		#region Public Properties

		[DataMember(Name = "code")]
		public int Code { get; set; }

		[DataMember(Name = "error_message")]
		public string ErrorMessage { get; set; }

		[DataMember(Name = "error_type")]
		public string ErrorType { get; set; }

		#endregion
	}
}
