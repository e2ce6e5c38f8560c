/*
 * Tag name and media count; it also serves as the entry type in TagSearchResponse results.
 */
using System.Runtime.Serialization;
using Ralrazo.NewCore.Contracts.DTOs;

namespace Ralrazo.NewCore
{
    [DataContract]
    public class TagInfoResponse : ResponseBase
    {

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "media_count")]
        public int MediaCount { get; set; }
    }

}
