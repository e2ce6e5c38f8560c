/*
 * Address-book suggestions as SuggestedFriendItem entries under "items", unlike the plain user
 * list in FindAddressBookContactsResponse.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using Ralrazo.NewCore.Contracts.DTOs;

namespace Ralrazo.NewCore.Contracts.Responses
{
    [DataContract]
    public class NuxFindAddressBookContactsResponse : ResponseBase
    {
        [DataMember(Name = "items")]
        public List<SuggestedFriendItem> Items { get; set; }
    }
}
