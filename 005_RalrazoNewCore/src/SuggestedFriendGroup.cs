/*
 * Group of suggested users read from the items key; an absent key leaves the list null.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Ralrazo.NewCore
{
    [DataContract]
    public class SuggestedFriendGroup
    {
        [DataMember(Name="items")]
        public List<SuggestedFriendItem> Items { get; set; }
    }
}
