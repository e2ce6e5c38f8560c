/*
 * Account-creation result: the new user, an "account_created" flag and any registration errors,
 * added to what ResponseBase carries.
 */
using System.Runtime.Serialization;
using Ralrazo.NewCore.Contracts.DTOs;

namespace Ralrazo.NewCore
{
    [DataContract]
    public class AccountCreateResponse : ResponseBase
    {
        [DataMember(Name = "created_user")]
        public User CreatedUser { get; set; }

        [DataMember(Name = "account_created")]
        public bool Created { get; set; }

        [DataMember(Name = "errors")]
        public RegistrationErrors Errors { get; set; }
    }
}
