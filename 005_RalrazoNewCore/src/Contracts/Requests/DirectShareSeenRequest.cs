/*
 * Request body marking direct shares as seen up to the seen_up_to value, plus the session values
 * _uid, _csrftoken and uuid.
 */
using System.Runtime.Serialization;
namespace Ralrazo.NewCore.Contracts.Requests
{
	[DataContract]
	public class DirectShareSeenRequest
	{
		[DataMember(Name = "_uid")]
		public string Uid { get; set; }
		[DataMember(Name = "_csrftoken")]
		public string CsrfToken { get; set; }
		[DataMember(Name = "seen_up_to")]
		public string SeenUpTo { get; set; }
		[DataMember(Name = "uuid")]
		public string Uuid { get; set; }
	}
}
