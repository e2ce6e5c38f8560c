/*
 * Pairs a user id with that user's Friendship status; neither property has DataMember, so
 * data-contract serialization skips both.
 */
using System.Runtime.Serialization;
namespace Ralrazo.NewCore
{
	[DataContract]
	public class FriendshipMany
	{

		#region Public Properties

		public string UserId { get; set; }
		public Friendship FriendshipStatus { get; set; }

		#endregion
	}
}
