/*
 * Request body with the comment text; DirectShareCommentRequest derives from it and adds members.
 */
using System.Runtime.Serialization;
namespace Ralrazo.NewCore
{
	[DataContract]
	public class CommentRequest
	{

		#region Public Properties

		[DataMember(Name = "comment_text")]
		public string Text { get; set; }

		#endregion
	}
}
