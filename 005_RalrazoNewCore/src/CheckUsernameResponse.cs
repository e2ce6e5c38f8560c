/*
 * Reply to a username check, echoing the name under "username" and whether it is free under
 * "available".
 */
using System.Runtime.Serialization;

namespace Ralrazo.NewCore
{
    [DataContract]
    public class CheckUsernameResponse : ResponseBase
    {
        [DataMember(Name = "username")] 
        public string Username { get; set; }

        [DataMember(Name = "available")]
        public bool IsAvailable { get; set; }
    }
}
