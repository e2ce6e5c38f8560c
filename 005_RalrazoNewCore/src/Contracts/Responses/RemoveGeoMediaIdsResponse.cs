/*
 * Reply to removing geo media ids, returning a "ticket" string.
 */
using System.Runtime.Serialization;

namespace Ralrazo.NewCore.Contracts.Responses
{
    [DataContract]
    public class RemoveGeoMediaIdsResponse : ResponseBase
    {
        [DataMember(Name = "ticket")]
        public string Ticket { get; set; }
    }
}
