/*
 * Login reply: the signed-in user from "logged_in_user" and, under "fb_me", the linked Facebook
 * profile.
 */
using System.Runtime.Serialization;
using Ralrazo.NewCore.Contracts.DTOs;

namespace Ralrazo.NewCore.Contracts.Responses
{
    [DataContract]
    public class LoginResponse : ResponseBase
    {
        [DataMember(Name = "logged_in_user")]
        public User UserDetails { get; set; }

        [DataMember(Name = "fb_me")]
        public FacebookUser FacebookUser { get; set; }
    }
}
