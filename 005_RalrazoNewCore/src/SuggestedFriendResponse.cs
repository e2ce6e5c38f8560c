/*
 * Friend suggestions grouped into SuggestedFriendGroup entries under "groups", added to the
 * ResponseBase fields.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using Ralrazo.NewCore.Contracts.DTOs;

namespace Ralrazo.NewCore
{
    [DataContract]
    public class SuggestedFriendResponse : ResponseBase
    {
        [DataMember(Name = "groups")]
        public List<SuggestedFriendGroup> Groups { get; set; }
    }

}
