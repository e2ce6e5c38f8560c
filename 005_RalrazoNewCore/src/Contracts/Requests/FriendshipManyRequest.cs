/*
 * Request body about several users at once; user_ids is one string, so the caller joins the ids
 * itself.
 */
using System.Runtime.Serialization;
namespace Ralrazo.NewCore.Contracts.Requests
{
	[DataContract]
	public class FriendshipManyRequest
	{

		#region Public Properties

		[DataMember(Name = "_uid")]
		public string Uid { get; set; }
		[DataMember(Name = "_csrftoken")]
		public string CsrfToken { get; set; }
		[DataMember(Name = "user_ids")]
		public string UserIDs { get; set; }

		#endregion
	}
}
