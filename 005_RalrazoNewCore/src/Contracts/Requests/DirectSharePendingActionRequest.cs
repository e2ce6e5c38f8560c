/*
 * Request body with the session values _uid, _csrftoken and uuid; this last key has no leading
 * underscore, unlike _uuid elsewhere.
 */
using System.Runtime.Serialization;
namespace Ralrazo.NewCore.Contracts.Requests
{
	[DataContract]
	public class DirectSharePendingActionRequest
	{
		[DataMember(Name = "_uid")]
		public string Uid { get; set; }
		[DataMember(Name = "_csrftoken")]
		public string CsrfToken { get; set; }
		[DataMember(Name = "uuid")]
		public string Uuid { get; set; }
	}
}
