/*
 * Request body carrying only the _uid and _uuid session values for deleting a comment.
 */
using System.Runtime.Serialization;
namespace Ralrazo.NewCore
{
	[DataContract]
	public class DirectShareDeleteCommentRequest
	{
		[DataMember(Name = "_uid")]
		public string Uid { get; set; }
		[DataMember(Name = "_uuid")]
		public string Uuid { get; set; }
	}
}
