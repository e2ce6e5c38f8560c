/*
 * User lookup reply: the matching user and an "email_sent" flag for whether an email went out.
 */
using System.Runtime.Serialization;
using Ralrazo.NewCore.Contracts.DTOs;

namespace Ralrazo.NewCore
{
    [DataContract]
    public class LookupUserResponse : ResponseBase
    {
        [DataMember(Name = "user")]
        public User User { get; set; }

        [DataMember(Name = "email_sent")]
        public bool EmailSent { get; set; }
    }
}
