/*
 * Users who liked an item, read from "users" on top of the ResponseBase fields.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ralrazo.NewCore.Contracts.DTOs;

namespace Ralrazo.NewCore
{
    [DataContract]
    public class LikersResponse : ResponseBase
    {
        [DataMember(Name = "users")]
        public List<User> Users { get; set; }
    }
}
