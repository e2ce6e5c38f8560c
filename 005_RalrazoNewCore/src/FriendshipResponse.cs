/*
 * A single friendship status read from the "friendship_status" key, on top of the ResponseBase
 * fields.
 */
using System.Runtime.Serialization;

using Ralrazo.NewCore.Contracts.DTOs;

namespace Ralrazo.NewCore
{
    [DataContract]
    public class FriendshipResponse : ResponseBase
    {   
        [DataMember(Name = "friendship_status")]
        public Friendship FriendshipStatus { get; set; }
    }
}
