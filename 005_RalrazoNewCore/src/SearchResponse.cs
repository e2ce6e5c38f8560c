/*
 * User search result: the matching users plus "num_results", mapped to UserCount, which the reply
 * carries separately from the list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using Ralrazo.NewCore.Contracts.DTOs;

namespace Ralrazo.NewCore
{
    [DataContract]
    public class SearchResponse : ResponseBase
    {
        [DataMember(Name = "num_results")]
        public int UserCount { get; set; }

        [DataMember(Name = "users")]
        public List<User> Users { get; set; }
    }
}
