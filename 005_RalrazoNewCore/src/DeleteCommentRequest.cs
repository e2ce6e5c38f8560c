/*
 * Request body naming the comment to delete and the media it belongs to.
 */
using System.Runtime.Serialization;

namespace Ralrazo.NewCore
{
	[DataContract]
	public class DeleteCommentRequest
	{
		[DataMember(Name="comment_id")]
		public string CommentID { get; set; }
		[DataMember(Name="media_id")]
		public string MediaID { get; set; }
	}
}
