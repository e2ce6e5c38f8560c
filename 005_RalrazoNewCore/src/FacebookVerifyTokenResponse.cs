/*
 * Reply to a Facebook token check: the token string and the matching user under "user".
 */
using System.Runtime.Serialization;

namespace Ralrazo.NewCore
{
    [DataContract]
    public class FacebookVerifyTokenResponse : ResponseBase
    {
        [DataMember(Name = "token")]
        public string token { get; set; }

        [DataMember(Name = "user")]
        public Contracts.DTOs.User UserDetails { get; set; }
    }
}
