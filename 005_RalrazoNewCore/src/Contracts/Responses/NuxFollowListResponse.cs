/*
 * Follow suggestions read from "items" as SuggestedFriendItem entries, on top of the ResponseBase
 * fields.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using Ralrazo.NewCore.Contracts.DTOs;

namespace Ralrazo.NewCore.Contracts.Responses
{
    [DataContract]
    public class NuxFollowListResponse : ResponseBase
    {
        [DataMember(Name = "items")]
        public List<SuggestedFriendItem> Items { get; set; }
    }
}
