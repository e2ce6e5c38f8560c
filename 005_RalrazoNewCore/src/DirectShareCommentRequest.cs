/*
 * Comment body for a direct share: the inherited comment_text plus session values, a client
 * request id and the last comment id seen.
 */
using System.Runtime.Serialization;
namespace Ralrazo.NewCore
{
	[DataContract]
	public class DirectShareCommentRequest : CommentRequest
	{

		#region Public Properties

		/// <summary>
		/// The serializer writes base-class members first, so comment_text precedes these keys.
		/// </summary>
		[DataMember(Name = "_uid")]
		public string Uid { get; set; }
		[DataMember(Name = "_csrftoken")]
		public string CsrfToken { get; set; }
		[DataMember(Name = "_uuid")]
		public string Uuid { get; set; }
		[DataMember(Name = "client_request_uid")]
		public string ClientRequestUid { get; set; }
		[DataMember(Name = "last_comment_id")]
		public string LastCommentId { get; set; }

		#endregion
	}
}
