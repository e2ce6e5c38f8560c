/*
 * Reads the member keyed "0" into Enabled, kept as a string.
 */
using System.Runtime.Serialization;

namespace Ralrazo.NewCore.Contracts.Responses
{
    [DataContract]
    public class OpenGraphResponse : ResponseBase
    {
        [DataMember(Name = "0")]
        public string Enabled { get; set; }
    }
}
