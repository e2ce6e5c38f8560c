/*
 * Extra error detail holding limit_amount, read as a string.
 */
using System.Runtime.Serialization;

namespace Ralrazo.NewCore
{
    [DataContract]
    public class ServerErrorAdditionalInfo
    {
        [DataMember(Name="limit_amount")]
        public string LimitAmount { get; set; }
    }
}
