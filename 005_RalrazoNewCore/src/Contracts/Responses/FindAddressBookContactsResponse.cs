/*
 * Contact-matching result: the users found from an address book, read from the "users" key.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using Ralrazo.NewCore.Contracts.DTOs;

namespace Ralrazo.NewCore.Contracts.Responses
{
    [DataContract]
    public class FindAddressBookContactsResponse : ResponseBase
    {
        [DataMember(Name = "users")]
        public List<User> Users { get; set; }
    }
}
