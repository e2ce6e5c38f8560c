/*
 * Facebook signup reply carrying the "fb_me" profile as FacebookUser.
 */
using System.Runtime.Serialization;

namespace Ralrazo.NewCore
{
    [DataContract]
    public class FbSignupResponse : ResponseBase
    {
        [DataMember(Name = "fb_me")]
        public FacebookUser FacebookUser { get; set; }
    }
}
