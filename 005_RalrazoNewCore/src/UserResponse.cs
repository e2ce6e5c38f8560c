/*
 * Single user profile read from "user" into UserDetails, with the shared ResponseBase fields.
 */
using System.Runtime.Serialization;
using Ralrazo.NewCore.Contracts.DTOs;

namespace Ralrazo.NewCore
{
    [DataContract]
    public class UserResponse : ResponseBase
    {
        [DataMember(Name = "user")] 
        public User UserDetails { get; set; }
    }
}
