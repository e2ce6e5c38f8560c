/*
 * Tag search reply listing matches under "results", each a TagInfoResponse with its own base
 * fields.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ralrazo.NewCore.Contracts.DTOs;

namespace Ralrazo.NewCore
{
    [DataContract]
    public class TagSearchResponse : ResponseBase
    {

        [DataMember(Name = "results")]
        public List<TagInfoResponse> Results { get; set; }
    }

}
