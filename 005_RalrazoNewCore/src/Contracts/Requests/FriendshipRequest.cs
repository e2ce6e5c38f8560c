/*
 * Request body for one user; user_id is a long, so it's written as a JSON number.
 */
using System.Runtime.Serialization;

namespace Ralrazo.NewCore.Contracts.Requests
{
    [DataContract]
    public class FriendshipRequest
    {
        [DataMember(Name = "user_id")]
        public long UserID { get; set; }
    }
}
