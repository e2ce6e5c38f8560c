/*
 * One page of a follow list: the users, the server's page size and a "big_list" flag, with the
 * shared ResponseBase fields.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using Ralrazo.NewCore.Contracts.DTOs;

namespace Ralrazo.NewCore.Contracts.Responses
{
    [DataContract]
    public class FollowListResponse : ResponseBase
    {
        [DataMember(Name = "big_list")]
        public bool BigList { get; set; }

        [DataMember(Name = "users")]
        public List<User> Users { get; set; }

        [DataMember(Name = "page_size")]
        public int PageSize { get; set; }
    }
}
