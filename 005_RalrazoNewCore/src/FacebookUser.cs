using System.Runtime.Serialization;
using Ralrazo.Helpers;

namespace Ralrazo.NewCore
{
    /// <summary>
    /// The Facebook name and e-mail the service sends back for a Facebook user with no account yet.
    /// </summary>
    [DataContract]
    public class FacebookUser : FacebookUsernameEmailResponse
    {
    }
}
