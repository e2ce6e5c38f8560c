/*
 * Relationship status with another user, read from JSON: pending requests each way, following in
 * each direction, blocking and privacy. Any flag absent from the JSON stays false.
 */
using System.Runtime.Serialization;

namespace Ralrazo.NewCore
{
	[DataContract]
	public class Friendship : ResponseBase
	{
		#region Public Fields

		[DataMember(Name = "incoming_request")]
		public bool IncomingRequest { get; set; }
		[DataMember(Name = "outgoing_request")]
		public bool OutgoingRequest { get; set; }
		[DataMember(Name = "following")]
		public bool Following { get; set; }
		[DataMember(Name = "followed_by")]
		public bool FollowedBy { get; set; }
		[DataMember(Name = "blocking")]
		public bool Blocking { get; set; }
		[DataMember(Name = "is_private")]
		public bool IsPrivate { get; set; }

		#endregion
	}
}
