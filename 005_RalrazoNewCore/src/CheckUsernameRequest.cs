/*
 * Request body holding the single username key to be checked.
 */
using System.Runtime.Serialization;

namespace Ralrazo.NewCore
{
    [DataContract]
    public class CheckUsernameRequest
    {
        [DataMember(Name="username")]
        public string Username {get;set;}
    }
}
