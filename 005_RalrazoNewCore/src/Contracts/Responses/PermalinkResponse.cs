/*
 * Returns a permalink string from the "permalink" key alongside ResponseBase fields.
 */
using System.Runtime.Serialization;

namespace Ralrazo.NewCore.Contracts.Responses
{
    [DataContract]
    public class PermalinkResponse : ResponseBase
    {
        [DataMember(Name = "permalink")]
        public string Permalink { get; set; }
    }
}
